/*
 * Renders the calculation results as a card, choosing the layout from the selected group's type.
 * Dollar groups show the taxable gross plus a list of whichever line items Calculate filled in,
 * with a note when the total sits at the group's cap. Entity and Flat groups show only the
 * estimated total. The component only reads Data, and MainComponent creates it only after Result
 * is set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazor.Components.Finance.BusinessLicenseTaxCalculator;

/// <summary>
/// The representation of Results.
/// </summary>
public partial class ResultsComponent : ComponentBase
{
    #region Markup
    /// <summary>
    /// Implements rendering tree for this component.
    /// </summary>
    /// <param name="__builder"></param>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "card mb-3");
        __builder.AddMarkupContent(2, "<div class=\"card-header bg-success text-white\"><label>Results</label></div>\r\n    ");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "card-body");
        // SelectedRateGroup must be non-null here; this holds because Calculate builds a Result
        // only when a group is selected.
        MainComponent.GroupType group = Data.Input.SelectedRateGroup.GroupType;
        switch (group)
        {
            case MainComponent.GroupType.Dollar:
                __builder.OpenElement(5, "p");
                __builder.AddMarkupContent(6, "\r\n                    Your Taxable Gross is ");
                __builder.OpenElement(7, "em");
                // Every amount is formatted with "C", the current culture's currency format.
                __builder.AddContent(8, Data.Input.Gross.Value.ToString("C"));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(9, "\r\n                ");
                __builder.OpenElement(10, "p");
                __builder.AddMarkupContent(11, "\r\n                    Your estimated tax breaks down as follows:\r\n                    ");
                __builder.OpenElement(12, "ul");
                // Each line item appears only when its value is non-null; for an exempt business
                // Calculate sets only EstimatedTotal, so the list then shows just a zero total.
                if (Data.Result.FirstYearBusinessLicenseTax != null)
                {
                    __builder.OpenElement(13, "li");
                    __builder.AddMarkupContent(14, "\r\n                                First Year Business License Tax: ");
                    __builder.OpenElement(15, "em");
                    __builder.AddContent(16, Data.Result.FirstYearBusinessLicenseTax.Value.ToString("C"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                if (Data.Result.RenewalMinimumTax != null)
                {
                    __builder.OpenElement(17, "li");
                    __builder.AddMarkupContent(18, "\r\n                                Renewal Minimum Tax: ");
                    __builder.OpenElement(19, "em");
                    __builder.AddContent(20, Data.Result.RenewalMinimumTax.Value.ToString("C"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                if (Data.Result.RenewalBusinessLicenseTax != null)
                {
                    __builder.OpenElement(21, "li");
                    __builder.AddMarkupContent(22, "\r\n                                Renewal Business License Tax: ");
                    __builder.OpenElement(23, "em");
                    __builder.AddContent(24, Data.Result.RenewalBusinessLicenseTax.Value.ToString("C"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                if (Data.Result.EstimatedTotal != null)
                {
                    __builder.OpenElement(25, "li");
                    __builder.AddMarkupContent(26, "\r\n                                Estimated Total: ");
                    __builder.OpenElement(27, "strong");
                    __builder.AddContent(28, ((decimal)Data.Result.EstimatedTotal).ToString("C"));
                    __builder.CloseElement();
                    // The note shows only when the cap decided the total. Example for group 2
                    // (maximum 25,000): a gross of 30,000,000 gives 1.25 × 29,940 = 37,425 plus
                    // 75, or 37,500, which Calculate lowers to 25,000, equal to Maximum.
                    if (Data.Result.Maximum != null && Data.Result.EstimatedTotal == Data.Result.Maximum)
                    {
                        __builder.OpenElement(29, "div");
                        __builder.OpenElement(30, "small");
                        __builder.AddContent(31, "(Your rate group has a maximum tax of ");
                        __builder.AddContent(32, ((decimal)Data.Result.Maximum).ToString("C"));
                        __builder.AddContent(33, ")");
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                break;
            case MainComponent.GroupType.Entity:
                __builder.OpenElement(34, "p");
                __builder.AddMarkupContent(35, "\r\n                    Your estimated tax is ");
                __builder.OpenElement(36, "strong");
                // The cast expects EstimatedTotal to hold a value; Calculate sets it to Rate times
                // the entered entity count, e.g. 3 taxi vehicles at 250 give 750.
                __builder.AddContent(37, ((decimal)Data.Result.EstimatedTotal).ToString("C"));
                __builder.CloseElement();
                __builder.CloseElement();
                break;
            case MainComponent.GroupType.Flat:
                __builder.OpenElement(38, "p");
                __builder.AddMarkupContent(39, "\r\n                    Your estimated tax is a flat rate of ");
                __builder.OpenElement(40, "strong");
                // For a Flat group the total is just the group's Rate, e.g. 50 for the vendor
                // group.
                __builder.AddContent(41, ((decimal)Data.Result.EstimatedTotal).ToString("C"));
                __builder.CloseElement();
                __builder.CloseElement();
                break;
        }
        // Closes card-body and then the outer card.
        __builder.CloseElement();
        __builder.CloseElement();
    }
    #endregion
}
