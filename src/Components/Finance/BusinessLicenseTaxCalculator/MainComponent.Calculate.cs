/*
 * Turns the user's inputs into a Result. OnInitialized seeds the model through Reset, the
 * Calculate button runs Calculate only when CalculateDisabled allows it, and DataChanged receives
 * the model back from child components. Dollar groups tax gross above a threshold plus a fixed
 * minimum, Entity groups multiply a rate by a count, and Flat groups charge the rate itself.
 */
namespace Blazor.Components.Finance.BusinessLicenseTaxCalculator;

public partial class MainComponent
{
    /// <summary>
    /// Event handler for Initialized.
    /// </summary>
    protected override void OnInitialized()
    {
        this.Reset();
    }

    /// <summary>
    /// Event handler for Calculate Button.
    /// </summary>
    /// <returns></returns>
    private async Task Calculate()
    {
        // A fixed minimum added to every non-exempt Dollar result.
        int renewalMinimumTax = 75;

        if (this.data.Input.SelectedRateGroup != null)
        {
            switch (this.data.Input.SelectedRateGroup.GroupType)
            {
                case GroupType.Dollar:
                    // The business is exempt only when gross is below 40,000 and the exemption box
                    // is true; the whole result is then a total of 0.
                    if (!(this.data.Input.Gross.Value < 40000M && this.data.Input.SmallBusinessExemption == true))
                    {
                        // Tax applies per Unit of gross above Threshold. For group 1 with gross
                        // 100,000: (100,000 − 60,000) / 1,000 = 40, times 1.25 = 50. At or below
                        // 60,000 the tax stays null.
                        this.data.Result = new()
                        {
                            RenewalBusinessLicenseTax = this.data.Input.Gross.Value <= this.data.Input.SelectedRateGroup.Threshold
                                ? null : this.data.Input.SelectedRateGroup.Rate * ((this.data.Input.Gross.Value - this.data.Input.SelectedRateGroup.Threshold) / this.data.Input.SelectedRateGroup.Unit),
                            RenewalMinimumTax = renewalMinimumTax
                        };

                        this.data.Result.EstimatedTotal = (this.data.Result.RenewalBusinessLicenseTax ?? 0M) + this.data.Result.RenewalMinimumTax;

                        // Add to First Year totals.
                        if (this.data.Input.FirstYear == true)
                        {
                            this.data.Result.FirstYearBusinessLicenseTax = this.data.Result.RenewalBusinessLicenseTax;
                            // A first year repeats the license tax, so the same example totals 50
                            // + 75 + 50 = 175.
                            this.data.Result.EstimatedTotal += this.data.Result.FirstYearBusinessLicenseTax ?? 0M;
                        }

                        if (this.data.Input.SelectedRateGroup.Maximum != null)
                        {
                            this.data.Result.Maximum = this.data.Input.SelectedRateGroup.Maximum;
                            // The cap applies after the first-year addition, so it limits the
                            // combined total.
                            this.data.Result.EstimatedTotal = Math.Min(this.data.Result.EstimatedTotal.Value, this.data.Result.Maximum.Value);
                        }
                    }
                    else this.data.Result = new()
                    {
                        EstimatedTotal = 0M
                    };
                    break;
                case GroupType.Entity:
                    this.data.Result = new() { EstimatedTotal = this.data.Input.SelectedRateGroup.Rate * this.data.Input.Entities };
                    break;
                case GroupType.Flat:
                    this.data.Result = new() { EstimatedTotal = this.data.Input.SelectedRateGroup.Rate };
                    break;
            }
        }
    }

    /// <summary>
    /// Dermines if the Calculate button is disabled
    /// </summary>
    /// <returns></returns>
    private bool CalculateDisabled()
    {
        // The button is enabled once a group is chosen and either a gross or an entity count was
        // entered, or the group is Flat and needs no entry.
        if (this.data.Input.SelectedRateGroup != null && (this.data.Input.Gross != null || this.data.Input.Entities != null || this.data.Input.SelectedRateGroup?.GroupType == GroupType.Flat)) return false;
        else return true;
    }
    /// <summary>
    /// Handles datamodel update based on event.
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    private async Task DataChanged(Data data) => this.data = data;
}
