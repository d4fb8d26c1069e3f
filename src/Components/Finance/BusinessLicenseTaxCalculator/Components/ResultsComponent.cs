/*
 * Declares the Data parameter that the results markup reads; this component never writes to it.
 */
namespace Blazor.Components.Finance.BusinessLicenseTaxCalculator;

using Microsoft.AspNetCore.Components;

#pragma warning disable 1591
public partial class ResultsComponent : ComponentBase
{
    [Parameter]
    public MainComponent.Data Data { get; set; } = default!;
}
#pragma warning restore 1591
