/*
 * Drives the business license tax calculator through bUnit as a user would. The tests pick a rate
 * group, answer the radio questions and type amounts, then click Calculate and read the result
 * text. Each test starts from a fresh render made in the constructor under en-US culture, so the
 * asserted dollar amounts carry a dollar sign, thousands commas and two decimals. The helpers find
 * inputs by name and value and fire change events on them, which is how the component receives
 * each choice.
 */
using System.Globalization;
using AngleSharp.Dom;
using Blazor.Components.Finance.BusinessLicenseTaxCalculator;

namespace Blazor.Components.Tests;

public class BusinessLicenseTaxCalculatorTests : BunitContext
{
    private readonly IRenderedComponent<MainComponent> cut;

    public BusinessLicenseTaxCalculatorTests()
    {
        // Setting both the current and the default thread culture pins currency formatting for
        // this thread and for threads started later, so "$50.00" can't render in another format.
        CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
        cut = Render<MainComponent>();
    }

    /// <summary>
    /// The radio is found by its value, so the group must be one the component offers; Find throws
    /// when nothing matches.
    /// </summary>
    private void Pick(int group) => cut.Find($"input[name=groupNumber][value='{group}']").Change(group.ToString());

    private void Answer(string name, string value) => cut.Find($"input[name={name}][value={value}]").Change(value);

    private void Type(string name, string value) => cut.Find($"input[name={name}]").Change(value);

    private IElement CalculateButton => cut.Find("button.btn-primary");

    private string Results()
    {
        CalculateButton.Click();
        // Reads the whole text of the parent of the .bg-success element, where the tests expect
        // every result line; Find throws if no result was rendered.
        return cut.Find(".bg-success").ParentElement!.TextContent;
    }

    [Fact]
    public void EstimatesARenewalAndResets()
    {
        Pick(1);
        Answer("firstYearRadio", "false");
        Type("gross", "100000");

        var results = Results();
        // For group 1, a renewal on 100000 gross gives a tax of 50 and a minimum tax of 75, for
        // the expected total of 125.
        Assert.Contains("Renewal Business License Tax: $50.00", results);
        Assert.Contains("Renewal Minimum Tax: $75.00", results);
        Assert.Contains("Estimated Total: $125.00", results);
        Assert.DoesNotContain("First Year", results);

        // The warning button resets the form: all eight group radios come back and no result block
        // remains.
        cut.Find("button.btn-warning").Click();
        Assert.Equal(8, cut.FindAll("input[name=groupNumber]").Count);
        Assert.Empty(cut.FindAll(".bg-success"));
    }

    [Fact]
    public void AFirstYearAddsTheFirstYearTax()
    {
        Pick(1);
        Answer("firstYearRadio", "true");
        // Setting a date and then clearing it checks that an emptied date field doesn't stop the
        // first year tax being added.
        cut.Find("input[type=date]").Change($"{DateTime.Today.Year}-02-01");
        cut.Find("input[type=date]").Change("");
        Type("gross", "100000");

        var results = Results();
        Assert.Contains("First Year Business License Tax: $50.00", results);
        // The total of 175 is the renewal case's 125 plus the first year tax of 50.
        Assert.Contains("Estimated Total: $175.00", results);
    }

    [Fact]
    public void TheGroupMaximumCapsTheTotalAndSaysSo()
    {
        Pick(2);
        Answer("firstYearRadio", "false");
        Type("gross", "30000000");

        var results = Results();
        // In group 2, 30000000 gross yields a total equal to the group maximum of 25,000, with a
        // note naming that cap.
        Assert.Contains("Estimated Total: $25,000.00", results);
        Assert.Contains("(Your rate group has a maximum tax of $25,000.00)", results);
    }

    [Fact]
    public void TheSmallBusinessExemptionClearsTheTax()
    {
        Pick(3);
        Answer("firstYearRadio", "false");
        Type("gross", "30000");
        Answer("sbeRadio", "true");

        var results = Results();
        // The exemption brings the total to zero and removes the minimum tax line as well.
        Assert.Contains("Estimated Total: $0.00", results);
        Assert.DoesNotContain("Renewal Minimum Tax", results);
    }

    [Fact]
    public void EntityGroupsChargeTheRatePerEntity()
    {
        Pick(5);
        // Group 5 states its rate per vehicle before any count is typed; 3 entities at $50.00 each
        // give $150.00.
        Assert.Contains("Your tax rate is $50.00 per Vehicle", cut.Markup);
        Type("entities", "3");

        Assert.Contains("Your estimated tax is $150.00", Results());
    }

    [Fact]
    public void TheVendorGroupPaysTheFlatRate()
    {
        Pick(8);

        // Group 8 needs no input: Calculate is clicked right after picking it and shows the flat
        // rate.
        Assert.Contains("Your estimated tax is a flat rate of $50.00", Results());
    }

    [Fact]
    public void CalculateStaysDisabledUntilAnAmountIsGiven()
    {
        // Calculate stays disabled with no group, with a group but no count, and with a count that
        // isn't a number; only a count that parses enables it.
        Assert.True(CalculateButton.HasAttribute("disabled"));
        Pick(5);
        Assert.True(CalculateButton.HasAttribute("disabled"));
        Type("entities", "three");
        Assert.True(CalculateButton.HasAttribute("disabled"));
        Type("entities", "3");
        Assert.False(CalculateButton.HasAttribute("disabled"));
    }
}
