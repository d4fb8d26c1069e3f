/*
 * Tests the fees and rates finder against fake CKAN answers chosen by query string. A request with
 * an sql parameter gets the fee records, and a request for department, category and activity gets
 * the full filter lists. Other field requests get the Planning lists, and everything else gets the
 * fee records. The constructor renders the component and waits until the department list has more
 * than one option, so each test starts with the lists loaded and no table. The helpers read option
 * texts, the fee names of the visible table rows, and the query of the last request.
 */
using System.Globalization;
using System.Text;
using System.Web;
using Blazor.Components.Finance.FeesRates;

namespace Blazor.Components.Tests;

public class FeesRatesComponentTests : BunitContext
{
    /// <summary>
    /// Four combinations whose distinct values fill the drop-downs: two departments, three
    /// categories and four activities, which the tests expect sorted.
    /// </summary>
    private const string Filters = """
        {"success":true,"result":{"records":[
        {"department":"Public Works","category":"Utilities","activity":"Water"},
        {"department":"Planning","category":"Permits","activity":"Signs"},
        {"department":"Planning","category":"Appeals","activity":"Hearings"},
        {"department":"Planning","category":"Permits","activity":"Building"}]}}
        """;

    /// <summary>
    /// Answer to narrowed field requests: the categories and activities found under Planning.
    /// </summary>
    private const string PlanningFilters = """
        {"success":true,"result":{"records":[{"category":"Permits","activity":"Signs"},{"category":"Appeals","activity":"Hearings"}]}}
        """;

    /// <summary>
    /// Two fees carry values the details and export must format. Fee 300.5 becomes $300.50 and
    /// deposit 0.125 keeps four decimals. The unit holds a comma and quotes for CSV quoting, one
    /// category contains '#', and the notes hold a link.
    /// </summary>
    private const string FeeRecords = """
        {"success":true,"result":{"records":[
        {"_id":1,"department":"Planning","division":"Current Planning","category":"Permits","activity":"Signs","keywords":"sign permit","fee_name_description":"Sign Permit","fee":"120","unit":"per sign, \"A\" frame","notes":""},
        {"_id":2,"department":"Planning","division":"Long Range","category":"Appeals #1","activity":"Hearings","keywords":"appeal fee","fee_name_description":"Appeal","fee":"300.5","deposit":"0.125","unit":"per appeal","notes":"<a href=\"https://www.city.example/appeals\">Appeals</a>"}]}}
        """;

    private readonly TestHandler handler;

    private readonly IRenderedComponent<FeesRatesComponent> cut;

    public FeesRatesComponentTests()
    {
        CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
        handler = new(request =>
        {
            var query = HttpUtility.ParseQueryString(request.RequestUri!.Query);
            // The order of checks matters: sql is tested first, so keyword searches get fee
            // records, and the exact field list tells the initial lists from narrowed ones.
            return query["sql"] != null ? FeeRecords
                : query["fields"] == "department,category,activity" ? Filters
                : query["fields"] != null ? PlanningFilters
                : FeeRecords;
        });
        Services.AddTestClients(handler, "DatastoreSearch", "DatastoreSearchSQL");
        // Loose mode makes any JavaScript call the component makes return a default value instead
        // of failing the render.
        JSInterop.Mode = JSRuntimeMode.Loose;
        cut = Render<FeesRatesComponent>();
        cut.WaitForState(() => cut.FindAll("#selectDepartment option").Count > 1);
    }

    /// <summary>
    /// Skips the leading option, so only values that came from the data remain.
    /// </summary>
    private string[] Options(string id) => cut.FindAll($"#{id} option").Skip(1).Select(option => option.TextContent).ToArray();

    /// <summary>
    /// Skips rows that carry aria-hidden and takes the first cell, the fee name, of each remaining
    /// row.
    /// </summary>
    private string[] Fees() => cut.FindAll("#virtualized-table tbody tr:not([aria-hidden])").Select(row => row.Children[0].TextContent).ToArray();

    private System.Collections.Specialized.NameValueCollection LastQuery() => HttpUtility.ParseQueryString(handler.Requests.Last().RequestUri!.Query);

    [Fact]
    public void ADepartmentNarrowsTheListsAndListsItsFees()
    {
        Assert.Equal(["Planning", "Public Works"], Options("selectDepartment"));
        Assert.Equal(["Appeals", "Permits", "Utilities"], Options("selectCategory"));
        Assert.Equal(["Building", "Hearings", "Signs", "Water"], Options("selectActivity"));
        // No table is rendered until a department, category, activity or keyword is given.
        Assert.Empty(cut.FindAll("#virtualized-table"));

        // Choosing Planning sends the filter {"department":"Planning"} and narrows the category
        // and activity lists to the Planning answer. It lists the fees in the answer's order and
        // points the PDF link at that department's file.
        cut.Find("#selectDepartment").Change("Planning");

        cut.WaitForAssertion(() => Assert.Equal(["Sign Permit", "Appeal"], Fees()));
        Assert.Equal(["Appeals", "Permits"], Options("selectCategory"));
        Assert.Equal(["Hearings", "Signs"], Options("selectActivity"));
        Assert.Equal("""{"department":"Planning"}""", LastQuery()["filters"]);
        Assert.Equal("https://www.city.example/media/Fees%20and%20Rates/Planning.pdf", cut.Find("#PDFDownloadLink").GetAttribute("href"));
    }

    [Fact]
    public void AKeywordSearchSendsTheSqlIntactAndListsWhatMatches()
    {
        // Each word becomes a LIKE on lower-cased keywords, joined with OR, against a fixed
        // resource id. The lists are then narrowed to the values of the matched fees, so Appeals
        // #1 appears.
        cut.Find("#inputKeywords").Change("fee permit");

        cut.WaitForAssertion(() => Assert.Equal(["Sign Permit", "Appeal"], Fees()));
        // Distinct collapses repeated identical SQL, so the single expected string means every SQL
        // request sent the same text.
        var sql = handler.Requests.Where(request => request.RequestUri!.Host == "datastoresearchsql.test").Select(request => HttpUtility.ParseQueryString(request.RequestUri!.Query)["sql"]).Distinct();
        Assert.Equal(["""SELECT * from "23515f81-c6e3-4f71-9447-ab570d95d0b6" where LOWER("keywords") LIKE LOWER('%fee%') OR LOWER("keywords") LIKE LOWER('%permit%')"""], sql);
        Assert.Equal(["Planning"], Options("selectDepartment"));
        Assert.Equal(["Appeals #1", "Permits"], Options("selectCategory"));
    }

    [Fact]
    public void SearchingAgainAfterAKeywordSearchSendsTheKeywordAndTheCurrentFilterOnceAndIntact()
    {
        // The ampersand in the keyword and the '#' in the category check that both survive query
        // encoding intact.
        cut.Find("#inputKeywords").Change("fee & permit");
        cut.WaitForAssertion(() => Assert.Equal(2, Fees().Length));

        cut.Find("#selectCategory").Change("Appeals #1");
        cut.Find("#searchButton").Click();
        cut.Find("#searchButton").Click();

        var queries = handler.Requests.Select(request => HttpUtility.ParseQueryString(request.RequestUri!.Query)).ToList();
        // Across both clicks, exactly one request may ask for the activity list, and it carries
        // the chosen category as its filter.
        Assert.Equal("""{"category":"Appeals #1"}""", queries.Single(query => query["fields"] == "activity")["filters"]);
        Assert.Equal("""{"category":"Appeals #1"}""", queries.Last(query => query["sql"] != null)["filters"]);
        // The last request is a datastore search carrying both the typed keyword as q and the
        // category filter.
        Assert.Equal(("fee & permit", """{"category":"Appeals #1"}"""), (queries.Last()["q"], queries.Last()["filters"]));
    }

    [Fact]
    public void ARowShowsItsDetails()
    {
        cut.Find("#selectDepartment").Change("Planning");
        cut.WaitForAssertion(() => Assert.Equal(2, Fees().Length));

        // Clicking the second row opens the Appeal fee's details. The fee shows two decimals and
        // the deposit four, Notes renders the link, and no Comments row appears; the clicked row
        // gets table-primary.
        cut.FindAll("#virtualized-table tbody tr:not([aria-hidden])")[1].Click();

        var details = cut.FindAll("table.table-bordered tr").ToDictionary(row => row.Children[0].TextContent, row => row.Children[1]);
        Assert.Equal("Long Range", details["Division"].TextContent);
        Assert.Equal("$300.50", details["Fee"].TextContent);
        Assert.Equal("$0.1250", details["Deposit"].TextContent);
        Assert.Equal("https://www.city.example/appeals", details["Notes"].QuerySelector("a")!.GetAttribute("href"));
        Assert.False(details.ContainsKey("Comments"));
        Assert.Equal("table-primary", cut.FindAll("#virtualized-table tbody tr:not([aria-hidden])")[1].ClassName);
    }

    [Fact]
    public void TheExportHoldsTheTableRowsByName()
    {
        cut.Find("#selectDepartment").Change("Planning");
        cut.WaitForAssertion(() => Assert.Equal(2, Fees().Length));

        // The download link carries the CSV as base64 in a data URL. Decoded, each header name is
        // preceded by a space and each line ends with CRLF. The unit with a comma is quoted with
        // its quotes doubled, and the notes are reduced to the link's address. The expected order
        // puts Appeals #1 before Permits, unlike the table.
        string href = cut.Find("a[download='fees-or-rates-export.csv']").GetAttribute("href")!;
        Assert.StartsWith("data:text/csv;base64,", href);
        Assert.Equal(
            " Department, Division, Category, Fee Name, Fee, Fee Other, Unit, Notes\r\n" +
            "Planning,Long Range,Appeals #1,Appeal,$300.50,,per appeal,https://www.city.example/appeals\r\n" +
            "Planning,Current Planning,Permits,Sign Permit,$120.00,,\"per sign, \"\"A\"\" frame\",\r\n",
            Encoding.UTF8.GetString(Convert.FromBase64String(href["data:text/csv;base64,".Length..])));
    }

    [Fact]
    public void ClearEmptiesTheTable()
    {
        cut.Find("#selectDepartment").Change("Planning");
        cut.WaitForAssertion(() => Assert.Equal(2, Fees().Length));

        // Reset removes the table, restores the full category list and empties the department
        // choice.
        cut.Find("#resetButton").Click();

        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("#virtualized-table")));
        Assert.Equal(["Appeals", "Permits", "Utilities"], Options("selectCategory"));
        Assert.Equal("", cut.Find("#selectDepartment").GetAttribute("value"));
    }
}
