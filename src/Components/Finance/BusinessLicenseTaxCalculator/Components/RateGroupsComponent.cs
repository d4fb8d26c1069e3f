/*
 * Handles a radio choice: the group number from the event becomes SelectedRateGroupNumber, the
 * matching RateGroup object is stored beside it, and the same Data is passed back to the parent
 * through DataChanged.
 */
namespace Blazor.Components.Finance.BusinessLicenseTaxCalculator;

using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

#pragma warning disable 1591
public partial class RateGroupsComponent : ComponentBase
{
    [Parameter]
    public MainComponent.Data Data { get; set; } = default!;

    [Parameter]
    public EventCallback<MainComponent.Data> DataChanged { get; set; }

    private async Task RateGroupChanged(ChangeEventArgs e)
    {
        // e.Value is the radio's value string, so choosing group 3 yields 3.
        this.Data.Input.SelectedRateGroupNumber = Convert.ToInt32(e.Value);
        this.Data.Input.SelectedRateGroup = this.Data.RateGroups.SingleOrDefault(item => item.Number == this.Data.Input.SelectedRateGroupNumber);

        if (this.Data.Input.SelectedRateGroup != null)
        {
            switch (this.Data.Input.SelectedRateGroup.GroupType)
            {
                case MainComponent.GroupType.Dollar:
                    break;
                case MainComponent.GroupType.Entity:
                    break;
                case MainComponent.GroupType.Flat:
                    break;
            }
        }

        // The parent stores this Data and re-renders, which shows the entry fields for the chosen
        // group.
        await this.DataChanged.InvokeAsync(this.Data);
    }
}
#pragma warning restore 1591
