/*
 * Lays out the calculator page: a fixed introduction, the group picker, the entry component that
 * matches the chosen group's type, the results once computed, and the Calculate and Reset buttons.
 * Child components share the same Data object and hand it back through DataChanged, which just
 * stores it, so the page re-renders with the new state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazor.Components.Finance.BusinessLicenseTaxCalculator;

/// <summary>
/// Estimates the business license tax based on user inputs.
/// </summary>
public partial class MainComponent
{
    #region Markup
    /// <summary>
    /// Implements rendering tree for this component.
    /// </summary>
    /// <param name="__builder"></param>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, "<div><p>Use this tool to estimate your Santa Dorvovel Business License tax.</p>\r\n    <p><strong>Disclaimer</strong>: This tool is a public resource for&nbsp;general information and should be used only as a reference to the potential business license tax. The information presented on this website is in no way intended to be a final tax bill and the City of Santa Dorvovel in no way shall assume any liability of any error or inaccuracies.</p>\r\n    <p>Your Santa Dorvovel business license tax due may be higher or lower depending on other factors. Additional fees and assessments may apply, depending upon the business activity and location. Please refer to your business license renewal notice for more details or contact the <a href=\"mailto:business.license@city.example\">Business License</a>&nbsp;office.</p></div>");
        // OnInitialized runs Reset before the first render, so data is normally set when this
        // check runs.
        if (this.data != null)
        {
            __builder.OpenComponent<RateGroupsComponent>(1);
            __builder.AddAttribute(2, "Data", data);
            __builder.AddAttribute(3, "DataChanged", EventCallback.Factory.Create<Data>(this, DataChanged));
            __builder.CloseComponent();
            // IsDollar and IsEntity return false while SelectedRateGroupNumber is 0, so no entry
            // component appears before a group is picked; at most one of them is true for a given
            // group.
            if (IsDollar())
            {
                __builder.OpenComponent<DollarEntryComponent>(4);
                __builder.AddAttribute(5, "Data", data);
                __builder.AddAttribute(6, "DataChanged", EventCallback.Factory.Create<Data>(this, DataChanged));
                __builder.CloseComponent();
            }
            if (IsEntity())
            {
                __builder.OpenComponent<EntityEntryComponent>(7);
                __builder.AddAttribute(8, "Data", data);
                __builder.AddAttribute(9, "DataChanged", EventCallback.Factory.Create<Data>(this, DataChanged));
                __builder.CloseComponent();
            }
            // Result stays null until Calculate runs, and Reset clears it again.
            if (data.Result != null)
            {
                __builder.OpenComponent<ResultsComponent>(10);
                __builder.AddAttribute(11, "Data", data);
                __builder.CloseComponent();
            }
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "form-group");
            __builder.OpenElement(14, "button");
            __builder.AddAttribute(15, "class", "btn btn-primary");
            __builder.AddAttribute(16, "type", "button");
            __builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Calculate));
            // Blazor omits a boolean attribute whose value is false, so the button is enabled
            // whenever CalculateDisabled returns false.
            __builder.AddAttribute(18, "disabled", CalculateDisabled());
            __builder.AddContent(19, "Calculate");
            __builder.CloseElement();
            __builder.AddMarkupContent(20, "\r\n        ");
            __builder.OpenElement(21, "button");
            __builder.AddAttribute(22, "class", "btn btn-warning");
            __builder.AddAttribute(23, "type", "button");
            // Reset replaces the whole model, returning the picker to its full list and removing
            // the results.
            __builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Reset));
            __builder.AddContent(25, "Reset");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
    #endregion
}
