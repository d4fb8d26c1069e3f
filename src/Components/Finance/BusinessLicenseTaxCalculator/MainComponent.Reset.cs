/*
 * Builds a fresh model holding the fixed list of eight tax rate groups and an empty Input.
 * OnInitialized calls it before the first render and the Reset button calls it again, so every
 * earlier choice and result is dropped.
 */
namespace Blazor.Components.Finance.BusinessLicenseTaxCalculator;

public partial class MainComponent
{
    /// <summary>
    /// Event handler for Reset Button.
    /// </summary>
    /// <returns></returns>
    private async Task Reset()
    {
        // Assigning a new Data rather than editing the old one clears Result and leaves
        // SelectedRateGroupNumber at 0, which makes the picker list every group again.
        this.data = new()
        {
            RateGroups = new List<RateGroup>()
            {

                new() {
                    // Group numbers must stay unique and above 0, since the picker, IsDollar and
                    // IsEntity look groups up by number with Single and treat 0 as no choice.
                    // Dollar groups charge Rate per Unit of gross above Threshold, e.g. 1.25 per
                    // 1,000 over 60,000, and group 2 alone has a Maximum. Entity groups charge
                    // Rate per counted entity, and the Flat group charges its Rate once.
                    Number = 1,
                    Activities = new string[] { "Corp/Admin Headquarters*", "Manufacturers", "Recreation & Entertainment", "Rental of Residential or Non-Residential Property", "Retail", "Wholesalers" },
                    Notes = new string[] { "*Corp/Admin enter Cost of Operations" },
                    GroupType  = GroupType.Dollar,
                    Rate = 1.25M,
                    Unit = 1000M,
                    Threshold = 60000M
                },
                new() {
                    Number = 2,
                    Activities = new string[] { "Auto Dealers" },
                    GroupType  = GroupType.Dollar,
                    Rate = 1.25M,
                    Unit = 1000M,
                    Threshold = 60000M,
                    Maximum = 25000M,
                },
                new() {
                    Number = 3,
                    Activities = new string[] { "Agent/Broker, Contractors, Sub/Specialty Contractors, Service" },
                    GroupType  = GroupType.Dollar,
                    Rate = 3,
                    Unit = 1000M,
                    Threshold = 60000M
                },
                new() {
                    Number = 4,
                    Activities = new string[] { "Professions" },
                    GroupType  = GroupType.Dollar,
                    Rate = 5,
                    Unit = 1000M,
                    Threshold = 60000M
                },
                new() {
                    Number = 5,
                    Activities = new string[] { "Delivery" },
                    GroupType  = GroupType.Entity,
                    Rate = 50,
                    Per = "Vehicle",
                    Pers = "Vehicles"
                },
                new() {
                    Number = 6,
                    Activities = new string[] { "Planners and Promoters for Special or Community Event" },
                    GroupType  = GroupType.Entity,
                    Rate = 150,
                    Per = "day (or fraction thereof)",
                    Pers = "days (or fraction thereof)"
                },
                new() {
                    Number = 7,
                    Activities = new string[] { "Taxi" },
                    GroupType  = GroupType.Entity,
                    Rate = 250,
                    Per = "Vehicle",
                    Pers = "Vehicles"
                },
                 new() {
                    Number = 8,
                    Activities = new string[] { "Vendor" },
                    GroupType  = GroupType.Flat,
                    Rate = 50
                }
                 
            }.AsEnumerable(),
            Input = new()
        };
    }
}
