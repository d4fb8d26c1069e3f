/*
 * Applies user edits to the shared Data object of the business license tax calculator. Each
 * handler writes to Data.Input, may adjust the allowed date window and the Start/End period, and
 * then raises DataChanged. The first-year choice sets the MinDate/MaxDate window that
 * StartingDateChanged later checks.
 */
using Microsoft.AspNetCore.Components;

namespace Blazor.Components.Finance.BusinessLicenseTaxCalculator
{
    public partial class DollarEntryComponent : ComponentBase
    {
        [Parameter]
        public MainComponent.Data Data { get; set; }

        [Parameter]
        public EventCallback<MainComponent.Data> DataChanged { get; set; }

        async Task FirstYearChanged(ChangeEventArgs e)
        {
            Data.Input.FirstYear = Convert.ToBoolean(e.Value);

            if (Data.Input.FirstYear.HasValue && Data.Input.FirstYear.Value is true)
            {
                // In a first year, the start must fall from July 1 of last year to June 30 of this
                // year; if today is in 2025, that is 2024-07-01 to 2025-06-30.
                Data.MinDate = new DateTime(DateTime.Today.Year - 1, 07, 01);
                Data.MaxDate = new DateTime(DateTime.Today.Year, 06, 30);
                Data.Input.StartingDate = null;
            }
            else
            {
                Data.MinDate = null;
                Data.MaxDate = null;
                // Otherwise the period is the whole prior calendar year.
                Data.Start = new DateTime(DateTime.Today.Year - 1, 01, 01);
                Data.End = new DateTime(DateTime.Today.Year - 1, 12, 31);
            }

            await DataChanged.InvokeAsync(Data);
        }

        async Task GrossChanged(ChangeEventArgs e)
        {
            if (decimal.TryParse(Convert.ToString(e.Value), out decimal value))
            {
                Data.Input.Gross = value;
            }
            else
            {
                // Text that does not parse clears Gross instead of keeping the previous amount.
                Data.Input.Gross = null;
            }

            await DataChanged.InvokeAsync(Data);
        }

        async Task SbeChanged(ChangeEventArgs e)
        {
            Data.Input.SmallBusinessExemption = Convert.ToBoolean(e.Value);

            await DataChanged.InvokeAsync(Data);
        }

        async Task StartingDateChanged(ChangeEventArgs e)
        {
            // A failed parse leaves DateTime.MinValue. Comparisons with a null MinDate or MaxDate
            // are false, so an invalid or out-of-window date leaves StartingDate unchanged.
            DateTime.TryParse(Convert.ToString(e.Value), out DateTime date);

            if (Data.MinDate <= date && date <= Data.MaxDate)
            {
                Data.Input.StartingDate = date;

                // A start in the current year ends the period on June 30 of this year. A start
                // last year ends it on December 31 of last year.
                if (Data.Input.StartingDate.Value.Year == DateTime.Today.Year)
                {
                    Data.Start = Data.Input.StartingDate;
                    Data.End = new DateTime(DateTime.Today.Year, 06, 30);
                }
                else
                {
                    Data.Start = Data.Input.StartingDate;
                    Data.End = new DateTime(DateTime.Today.Year - 1, 12, 31);
                }
            }

            await DataChanged.InvokeAsync(Data);
        }
    }
}
