namespace Blazor.Components.Finance.BusinessLicenseTaxCalculator;

public partial class MainComponent
{
    /// <summary>
    /// Determines if the selected group type uses dollar calculation.
    /// </summary>
    /// <returns></returns>
    private bool IsDollar()
    {
        // A number of 0 or less stops here without calling Single. Single throws unless exactly
        // one group has the number.
        return this.data.Input.SelectedRateGroupNumber > 0 && this.data.RateGroups.Single(item => item.Number == this.data.Input.SelectedRateGroupNumber).GroupType == GroupType.Dollar;
    }

    /// <summary>
    /// Determines if the selected group type uses entity calculation.
    /// </summary>
    /// <returns></returns>
    private bool IsEntity()
    {
        // Same guard and uniqueness rule as IsDollar.
        return this.data.Input.SelectedRateGroupNumber > 0 && this.data.RateGroups.Single(item => item.Number == this.data.Input.SelectedRateGroupNumber).GroupType == GroupType.Entity;
    }
}
