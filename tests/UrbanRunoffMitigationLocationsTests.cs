/*
 * Tests the urban runoff locations search. The page client at site.test answers the token request
 * with t0k3n, and the ArcGIS client gets the features field, throwing when it is null to stand for
 * an unreachable service. The constructor waits until the component holds the token, so every
 * search runs after the token has loaded.
 */
using System.Web;

namespace Blazor.Components.Tests;

public class UrbanRunoffMitigationLocationsTests : BunitContext
{
    private const string Locations = """
        {"objectIdFieldName":"OBJECTID","uniqueIdField":{"name":"OBJECTID","isSystemMaintained":true},"features":[
        {"attributes":{"Street_Add":"100 MAIN ST","LID_Type":"Bioretention"}},{"attributes":{"Street_Add":"100 MAIN ST","LID_Type":"Cistern"}}]}
        """;

    private string? features = Locations;

    private readonly TestHandler handler;

    private readonly IRenderedComponent<UrbanRunoffMitigationLocations> cut;

    public UrbanRunoffMitigationLocationsTests()
    {
        handler = new(request => request.RequestUri!.Host == "site.test" ? "t0k3n" : features ?? throw new HttpRequestException("unreachable"));
        Services.AddTestClients(handler, "ArcGIS");
        cut = Render<UrbanRunoffMitigationLocations>();
        cut.WaitForState(() => cut.Instance.AccessToken != null);
    }

    /// <summary>
    /// Joins each row's trimmed cell texts with " | "; a row with no text yields an empty string.
    /// </summary>
    private string[] Rows() => cut.FindAll("tbody tr").Select(row => string.Join(" | ", row.Children.Select(cell => cell.TextContent.Trim()))).ToArray();

    private IEnumerable<HttpRequestMessage> Queries => handler.Requests.Where(request => request.RequestUri!.Host == "arcgis.test");

    [Fact]
    public void ASearchForAnAddressListsTheMatchingLocations()
    {
        // A change event alone, with no click, sends exactly one query: a prefix LIKE on
        // Street_Add, two output fields, no geometry, and the token.
        cut.Find("input").Change("100 Main");

        cut.WaitForAssertion(() => Assert.Equal(["100 MAIN ST | Bioretention", "100 MAIN ST | Cistern"], Rows()));
        var uri = Assert.Single(Queries).RequestUri!;
        Assert.Equal("/ORGANIZATION_ID/arcgis/rest/services/PrivatelyOwnedUrbanRunoffMitigationBMPs/FeatureServer/0/query", uri.AbsolutePath);
        var query = HttpUtility.ParseQueryString(uri.Query);
        Assert.Equal("Street_Add LIKE '100 Main%'", query["where"]);
        Assert.Equal("Street_Add,LID_Type", query["outFields"]);
        Assert.Equal("false", query["returnGeometry"]);
        Assert.Equal("t0k3n", query["token"]);
    }

    [Fact]
    public void AnAddressWithoutALeadingNumberSendsNoQueryAndListsNothing()
    {
        // An address without a leading house number sends no query, and the table keeps one row
        // with no text.
        cut.Find("input").Change("Main");
        cut.Find("#q-button").Click();

        Assert.Empty(Queries);
        Assert.Equal([""], Rows());
    }

    [Theory]
    [InlineData("""{"error":{"code":498,"message":"Invalid token.","details":[]}}""")]
    [InlineData("<html>Service unavailable</html>")]
    [InlineData(null)]
    public void AnErrorAnswerClearsTheList(string? answer)
    {
        cut.Find("input").Change("100 Main");
        cut.WaitForAssertion(() => Assert.Equal(2, Rows().Length));

        // The three answers are an ArcGIS error object, text that isn't JSON, and a thrown request
        // failure; each must clear the two listed rows.
        features = answer;
        cut.Find("#q-button").Click();

        cut.WaitForAssertion(() => Assert.Equal([""], Rows()));
    }
}
