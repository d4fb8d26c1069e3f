/*
 * Tests the CKAN KPI card against a fake datastore. The handler answers the resourceshow.test host
 * with resource metadata, and every other request with the records field wrapped in a search
 * reply, or a 404 when that field is null. Because the records are read at answer time, a test can
 * replace them before it renders the card. Card renders the component with a fixed resource, date
 * and measure fields, unit, and a target of 40000 for 2026-12-31, then waits for the number to
 * appear. The tests then check the number, date range, track text and card class.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using System.Web;

namespace Blazor.Components.Tests;

public class CkanKpiTests : BunitContext
{
    // Monthly sums 5000, 15000, 10000, 20000, 45000 (rising); monthly counts 3, 2, 1, 1, 2 (falling); yearly sums 20000, 75000;
    // the last two values are empty, and April has no other.
    private string? records = """
        [{"d":"2025-11-03T00:00:00","m":1000},{"d":"2025-11-12T00:00:00","m":2000},{"d":"2025-11-20T00:00:00","m":2000},
        {"d":"2025-12-05T00:00:00","m":7000},{"d":"2025-12-19T00:00:00","m":8000},{"d":"2026-01-09T00:00:00","m":10000},
        {"d":"2026-02-13T00:00:00","m":20000},{"d":"2026-03-02T00:00:00","m":30000},{"d":"2026-03-16T00:00:00","m":15000},
        {"d":"2026-03-30T00:00:00","m":null},{"d":"2026-04-06T00:00:00","m":null}]
        """;

    /// <summary>
    /// Kept so the tests can inspect the query strings of the requests the card sent.
    /// </summary>
    private readonly TestHandler handler;

    public CkanKpiTests()
    {
        CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
        // Host names come from AddTestClients, which points each named client at its lower-cased
        // name under .test.
        handler = new(request => request.RequestUri!.Host == "resourceshow.test"
            ? """{"success":true,"result":{"id":"kpi","name":"Building Permits Issued"}}"""
            : records == null ? null : """{"success":true,"result":{"records":""" + records + "}}");
        Services.AddTestClients(handler, "DatastoreSearch", "ResourceShow");
    }

    private IRenderedComponent<CkanKpi> Card(string? successType = null, string? orientation = null, string grouping = "Month", string function = "Sum",
        string numberType = "Value", int? precision = null, string nullHandling = "Exclude")
    {
        var cut = Render<CkanKpi>(p => p.Add(x => x.ResourceId, "kpi").Add(x => x.DateFieldName, "d").Add(x => x.MeasureFieldName, "m").Add(x => x.Unit, "Permits")
            .Add(x => x.NumberType, numberType).Add(x => x.Precision, precision).Add(x => x.Grouping, grouping).Add(x => x.GroupFunction, function)
            .Add(x => x.NullHandling, nullHandling).Add(x => x.SuccessType, successType).Add(x => x.SuccessOrientation, orientation)
            .Add(x => x.TargetDateString, "2026-12-31").Add(x => x.TargetValue, 40000m));
        // The data loads asynchronously; waiting for .card-number keeps the assertions from
        // reading the card before the answer arrives.
        cut.WaitForState(() => cut.FindAll(".card-number").Count > 0);
        return cut;
    }

    private static string Number(IRenderedComponent<CkanKpi> cut) => cut.Find(".card-number").TextContent;

    /// <summary>
    /// Collapses runs of whitespace, so the indentation of the markup doesn't affect text
    /// comparisons.
    /// </summary>
    private static string Text(INode node) => Regex.Replace(node.TextContent, @"\s+", " ").Trim();

    [Fact]
    public void ShowsTheLastMonthOnTrackForItsTarget()
    {
        var cut = Card("Target", "Above");

        // March is the last month with values: 30000 + 15000 = 45000, with the null of 3.30
        // excluded. Its range runs from 3.1.26 to 3.31.26, and 45000 above the 40000 target with
        // orientation Above reads as on track.
        Assert.Equal("45000", Number(cut));
        Assert.Equal("Permits", cut.Find(".card-unit").TextContent);
        Assert.Equal("3.1.26 - 3.31.26", Text(cut.Find("div.card-dates")));
        Assert.Equal("On track", Text(cut.Find(".card-bar").FirstChild!));
        Assert.Contains("on-track", cut.Find(".card").ClassList);
        Assert.Equal("Dec 2026Target:40000", string.Concat(cut.FindAll(".card-bottom span").Select(span => span.TextContent)));
        var query = HttpUtility.ParseQueryString(handler.Requests.Single().RequestUri!.Query);
        // The single request asks for only the date and measure fields, sorted by date.
        Assert.Equal(("kpi", "d,m", "d"), (query["resource_id"], query["fields"], query["sort"]));
    }

    /// <summary>
    /// Trend expects Trending up for rising sums with Above, and Trending down for falling counts
    /// with Below. Period compares the last period with the one before: 45000 against 20000 by
    /// month, 75000 against 20000 by year. So Above reads as an increase and Below as no decrease.
    /// </summary>
    [Theory]
    [InlineData("Target", "Below", "Month", "Sum", "Off track", "off-track")]
    [InlineData("Trend", "Above", "Month", "Sum", "Trending up", "on-track")]
    [InlineData("Trend", "Below", "Month", "Count", "Trending down", "on-track")]
    [InlineData("Trend", "Above", "Month", "Count", "Not trending up", "off-track")]
    [InlineData("Period", "Above", "Month", "Sum", "Monthly increase", "on-track")]
    [InlineData("Period", "Below", "Month", "Sum", "No monthly decrease", "off-track")]
    [InlineData("Period", "Above", "Year", "Sum", "Annual increase", "on-track")]
    public void JudgesTheTrackBySuccessType(string successType, string orientation, string grouping, string function, string text, string cardClass)
    {
        var cut = Card(successType, orientation, grouping, function);

        Assert.Equal(text, Text(cut.Find(".card-bar").FirstChild!));
        Assert.Contains(cardClass, cut.Find(".card").ClassList);
    }

    [Fact]
    public void AYearGroupingCoversTheYear()
    {
        var cut = Card(grouping: "Year");

        // The 2026 values are 10000 + 20000 + 30000 + 15000 = 75000, the range covers the whole
        // year, and without a success type no track bar is drawn.
        Assert.Equal("75000", Number(cut));
        Assert.Equal("1.1.26 - 12.31.26", Text(cut.Find("div.card-dates")));
        Assert.Empty(cut.FindAll(".card-bar"));
    }

    /// <summary>
    /// With no precision the value shows as is. With precision 0, values of 1000 and up shorten
    /// with K or M (1234.5 to 1K, 2400000 to 2M) while 999 stays. Percentage multiplies by 100 and
    /// rounds (0.825 to 83% by default, 82.5% with one place).
    /// </summary>
    [Theory]
    [InlineData("Value", null, "1234.5", "1234.5")]
    [InlineData("Value", 0, "1234.5", "1K")]
    [InlineData("Value", 0, "2400000", "2M")]
    [InlineData("Value", 0, "999", "999")]
    [InlineData("Value", 2, "0.12345", "0.12")]
    [InlineData("Percentage", null, "0.825", "83%")]
    [InlineData("Percentage", 1, "0.825", "82.5%")]
    public void FormatsTheNumber(string numberType, int? precision, string value, string shown)
    {
        // A single March record holding the raw JSON number text replaces the shared records.
        records = $$"""[{"d":"2026-03-02T00:00:00","m":{{value}}}]""";

        var cut = Card(numberType: numberType, precision: precision);

        Assert.Equal(shown, Number(cut));
        // The unit is expected only for Value, not for Percentage.
        Assert.Equal(numberType == "Value", cut.FindAll(".card-unit").Count == 1);
    }

    /// <summary>
    /// Counting March without nulls gives 2, and its average is (30000 + 15000) / 2 = 22500. With
    /// nulls included, April's lone null record counts, so April becomes the last period, starting
    /// 4.1.26.
    /// </summary>
    [Theory]
    [InlineData("Count", "Exclude", "2", "3.1.26")]
    [InlineData("Average", "Exclude", "22500", "3.1.26")]
    [InlineData("Count", "Include", "1", "4.1.26")]
    public void GroupsTheValuesOfTheLastPeriod(string function, string nullHandling, string shown, string start)
    {
        var cut = Card(function: function, nullHandling: nullHandling);

        Assert.Equal(shown, Number(cut));
        Assert.StartsWith(start, cut.Find("div.card-dates").TextContent);
    }

    /// <summary>
    /// Both a 404 answer and records without a date must still render the card, with an empty
    /// number, the no-track class and no bar.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("""[{"d":null,"m":5}]""")]
    public void WithoutDatedRecordsShowsTheCardWithoutANumber(string? answer)
    {
        records = answer;

        var cut = Card("Target", "Above");

        Assert.Equal("", Number(cut));
        Assert.Contains("no-track", cut.Find(".card").ClassList);
        Assert.Empty(cut.FindAll(".card-bar"));
    }

    [Fact]
    public async Task CkanResourceReadsTheResourceMetadata()
    {
        var cut = Card();

        // CkanResource is called directly; the assertion below checks it queries the resource_show
        // client with id=kpi.
        var resource = await cut.Instance.CkanResource("kpi");

        Assert.Equal("Building Permits Issued", (string?)resource["name"]);
        Assert.Equal("?id=kpi", handler.Requests.Last().RequestUri!.Query);
    }
}
