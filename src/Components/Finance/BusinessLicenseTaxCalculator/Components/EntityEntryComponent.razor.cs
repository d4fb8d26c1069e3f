/*
 * Parses the entity count the user types and stores it, or null when it isn't a number, in the
 * shared Data. It then hands that same Data back through DataChanged.
 */
using Microsoft.AspNetCore.Components;

namespace Blazor.Components.Finance.BusinessLicenseTaxCalculator
{
    public partial class EntityEntryComponent : ComponentBase
    {
        [Parameter]
        public MainComponent.Data Data { get; set; }

        [Parameter]
        public EventCallback<MainComponent.Data> DataChanged { get; set; }

        async Task EntitiesChanged(ChangeEventArgs e)
        {
            if (decimal.TryParse(Convert.ToString(e.Value), out decimal value))
            {
                Data.Input.Entities = value;
            }
            else
            {
                Data.Input.Entities = null;
            }

            await DataChanged.InvokeAsync(Data);
        }
    }
}
