/*
 * Draws the rate-group picker as a card. While no group is chosen (SelectedRateGroupNumber is 0)
 * it lists every group as a radio option with its activities. Once a group is chosen it shows only
 * that group's number and activities, so the list stays collapsed until Reset builds a fresh
 * Input. Picking an option calls RateGroupChanged in the other half of this partial class. Each
 * integer passed to the builder is a fixed sequence number that Blazor uses to match frames
 * between renders, which is why the loop reuses the same numbers on every pass.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazor.Components.Finance.BusinessLicenseTaxCalculator;

#pragma warning disable 1591
public partial class RateGroupsComponent : ComponentBase
{
    #region Markup
    /// <summary>
    /// Implements rendering tree for this component.
    /// </summary>
    /// <param name="__builder"></param>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Nothing renders until both the group list and the Input object exist, since every branch
        // below reads them.
        if (this.Data.RateGroups != null && this.Data.Input != null)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "form-group mb-3");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "card");
            __builder.AddMarkupContent(4, "<div class=\"card-header bg-primary text-white\">\r\n                Select your Tax Rate Group\r\n            </div>\r\n            ");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "card-body");
            if (Data.Input.SelectedRateGroupNumber == 0)
            {
                foreach (MainComponent.RateGroup item in Data.RateGroups)
                {
                    __builder.OpenElement(7, "label");
                    __builder.AddAttribute(8, "style", "display: block");
                    __builder.OpenElement(9, "input");
                    __builder.AddAttribute(10, "type", "radio");
                    // A shared name makes the radios one exclusive set, and the value carries the
                    // group number as text, which RateGroupChanged converts back to a number.
                    __builder.AddAttribute(11, "name", "groupNumber");
                    __builder.AddAttribute(12, "value", item.Number);
                    __builder.AddAttribute(13, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, RateGroupChanged));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(14, "\r\n                            ");
                    __builder.OpenElement(15, "strong");
                    __builder.AddContent(16, "Group ");
                    __builder.AddContent(17, item.Number);
                    __builder.AddContent(18, ":");
                    __builder.CloseElement();
                    __builder.AddContent(19, " ");
                    __builder.OpenElement(20, "em");
                    __builder.AddContent(21, string.Join(", ", item.Activities));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            else
            {
                __builder.OpenElement(22, "strong");
                __builder.AddContent(23, "Group ");
                __builder.AddContent(24, Data.Input.SelectedRateGroupNumber);
                __builder.AddContent(25, ":");
                __builder.CloseElement();
                __builder.AddContent(26, " ");
                __builder.OpenElement(27, "em");
                // Single needs exactly one group with the selected number; zero or several matches
                // throw, so group numbers must stay unique.
                __builder.AddContent(28, string.Join(", ", Data.RateGroups.Single(item => item.Number == Data.Input.SelectedRateGroupNumber).Activities));
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
    #endregion
}
#pragma warning restore 1591
