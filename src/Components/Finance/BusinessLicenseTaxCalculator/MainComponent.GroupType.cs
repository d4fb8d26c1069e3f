namespace Blazor.Components.Finance.BusinessLicenseTaxCalculator;

public partial class MainComponent
{
    /// <summary>
    /// Determines the group type for tax calculation.
    /// </summary>
    public enum GroupType : int
    {
        /// <summary>
        /// Implicit values are Dollar = 0, Entity = 1, Flat = 2; reordering the members changes
        /// them.
        /// </summary>
        Dollar, Entity, Flat
    }
}
