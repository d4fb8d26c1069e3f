using Microsoft.AspNetCore.Components;

namespace Blazor.Components.Finance.BusinessLicenseTaxCalculator;

/// <summary>
/// Estimates the business license tax based on user inputs.
/// </summary>
public partial class MainComponent : ComponentBase
{
    /// <summary>
    /// The datamodel for this instance of the component.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// The input data for the tax calculation.
        /// </summary>
        public Input? Input { get; set; }

        /// <summary>
        /// The possible choices for the Tax Rate group.
        /// </summary>
        public IEnumerable<RateGroup> RateGroups { get; set; } = default!;

       /// <summary>
       /// The first valid date in the date picker.
       /// </summary>
        public DateTime? MinDate { get; set; }

        /// <summary>
        /// The last valid date in the date picker.
        /// </summary>
        public DateTime? MaxDate { get; set; }
        
        /// <summary>
        /// The start of the business cycle.
        /// </summary>
        public DateTime? Start { get; set; }
        
        /// <summary>
        /// The end of the business cycle.
        /// </summary>
        public DateTime? End { get; set; }

        /// <summary>
        /// The results of the tax calculation.
        /// </summary>
        public Result? Result { get; set; }
    }

    /// <summary>
    /// The output of the calculation
    /// </summary>
    public class Result
    {
        /// <summary>
        /// The first year business license tax.
        /// </summary>
        public decimal? FirstYearBusinessLicenseTax { get; set; }

        /// <summary>
        /// The renewal minimum tax.
        /// </summary>
        public decimal? RenewalMinimumTax { get; set; }

        /// <summary>
        /// The final business license tax.
        /// </summary>
        public decimal? RenewalBusinessLicenseTax { get; set; }

        /// <summary>
        /// The estimated tax based on user input.
        /// </summary>
        public decimal? EstimatedTotal { get; set; }

        /// <summary>
        /// The maximum cap on the tax calculation.
        /// </summary>
        public decimal? Maximum { get; set; }
    }

    /// <summary>
    /// The user's input for the tax calculation.
    /// </summary>
    public class Input
    {
        /// <summary>
        /// The Rate Group selected for calculation.
        /// </summary>
        public int SelectedRateGroupNumber { get; set; }

        /// <summary>
        /// The Rate Group data object for the SelectedRateGroupNumber.
        /// </summary>
        public RateGroup? SelectedRateGroup { get; set; }

        /// <summary>
        /// Whether or not this calculation is for first year.
        /// </summary>
        public bool? FirstYear { get; set; }

        /// <summary>
        /// Whether or not the use is eligable for a Small Business Exemption.
        /// </summary>
        public bool? SmallBusinessExemption { get; set; }

        /// <summary>
        /// The commencing business date.
        /// </summary>
        public DateTime? StartingDate { get; set; }

        /// <summary>
        /// The users Total Gross Receipts.
        /// </summary>
        public decimal? Gross { get; set; }

        /// <summary>
        /// The number of entities for entity based calculations.
        /// </summary>
        public decimal? Entities { get; set; }
    }

    /// <summary>
    /// The types of tax rate groups.
    /// </summary>
    public class RateGroup
    {
        /// <summary>
        /// The lookup number for the tax rate group.
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// An array of activities mapped to the tax rate group.
        /// </summary>
        public string[]? Activities { get; set; }

        /// <summary>
        /// Any notes (like if more information is needed) for the tax rate group.
        /// </summary>
        public string[]? Notes { get; set; }

        /// <summary>
        /// The group type for determining tax calcution approach.
        /// </summary>
        public GroupType GroupType { get; set; }

        /// <summary>
        /// The rate for tax calculation.
        /// </summary>
        public decimal Rate { get; set; }

        /// <summary>
        /// The unit used for calculation.
        /// </summary>
        public decimal Unit { get; set; }

        /// <summary>
        /// The threshold for calculations.
        /// </summary>
        public decimal Threshold { get; set; }

        /// <summary>
        /// The maximum allowed in the calculation.
        /// </summary>
        public decimal? Maximum { get; set; }

        /// <summary>
        /// The text representation for an entity per count (i.e. vehicle).
        /// </summary>
        public string? Per { get; set; }

        /// <summary>
        /// The resprentation for multiple entitys or a select entity (i.e. days)
        /// </summary>
        public string? Pers { get; set; }
    }

    /// <summary>
    /// The datamodel for this instance of the component.
    /// </summary>
    private Data data { get; set; } = default!;
}
