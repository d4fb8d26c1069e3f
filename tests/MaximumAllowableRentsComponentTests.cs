/*
 * Tests the maximum allowable rents lookup with a handler that routes on resource_id and filters.
 * Without a resource_id, the answer is a package of three resources. The first resource gives
 * street names when unfiltered and a parcel when filtered, the second gives two parcel rows, and
 * any other resource gives unit rows for both parcels. The constructor waits until the street
 * select has options, so the package and street list are loaded before each test.
 */
using System.Globalization;
using System.Web;
using Blazor.Components.RentControl;

namespace Blazor.Components.Tests;

public class MaximumAllowableRentsComponentTests : BunitContext
{
    /// <summary>
    /// Three resources with different last_modified values, one of them null; the test expects the
    /// 11-30 timestamp as the update date.
    /// </summary>
    private const string Package = """
        {"success":true,"result":{"count":1,"results":[{"id":"265721f6-12ee-4001-9657-452ddfecaf96","resources":[
        {"id":"5eba0f36-ed1c-417b-a83a-29f050507ff6","last_modified":"2026-11-28T12:00:00"},{"id":"a1afb282-5c0c-4f03-b073-207e32a4c3e5","last_modified":null},
        {"id":"c11d1f4e-17c6-4150-a543-f57ba6f2f76e","last_modified":"2026-11-30T12:00:00"}]}]}}
        """;

    private readonly TestHandler handler;

    private readonly IRenderedComponent<MaximumAllowableRentsComponent> cut;

    public MaximumAllowableRentsComponentTests()
    {
        CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
        handler = new(request =>
        {
            var query = HttpUtility.ParseQueryString(request.RequestUri!.Query);
            // A request without resource_id is the package search; filters tell the street list
            // from the parcel search on the first resource.
            return (query["resource_id"], query["filters"]) switch
            {
                (null, _) => Package,
                ("5eba0f36-ed1c-417b-a83a-29f050507ff6", null) => Records("""{"SITEMASTER_ADDRESS":"Sample St"},{"SITEMASTER_ADDRESS":"Example Blvd"}"""),
                ("5eba0f36-ed1c-417b-a83a-29f050507ff6", _) => Records("""{"PARCEL_NO":4280001001,"FULLSTNO":123,"SITEMASTER_ADDRESS":"Example Blvd"}"""),
                ("a1afb282-5c0c-4f03-b073-207e32a4c3e5", _) => Records("""{"_id":1,"FULLSTNO":123,"UMAddress":"Example Blvd","Parcel":4280001004},{"_id":2,"FULLSTNO":123,"UMAddress":"Example Blvd","Parcel":4280001001}"""),
                _ => Records("""
                    {"_id":1,"parcel_no":4280001001,"MAR1":1875,"UNITMASTER_ADDRESS":"123 Example Blvd","UNITMASTER_UNIT_ID":"10","BEDROOM":2,"effectivedate":"2019-06-01T00:00:00"},
                    {"_id":2,"parcel_no":4280001001,"MAR1":1450,"UNITMASTER_ADDRESS":"123 Example Blvd","UNITMASTER_UNIT_ID":"2B","BEDROOM":1},
                    {"_id":3,"parcel_no":4280001004,"MAR1":1600,"UNITMASTER_ADDRESS":"1500 Demo Ave","UNITMASTER_UNIT_ID":"3","BEDROOM":2},
                    {"_id":4,"parcel_no":4280001001,"MAR1":1425,"UNITMASTER_ADDRESS":"123 Example Blvd","UNITMASTER_UNIT_ID":"2A","BEDROOM":1},
                    {"_id":5,"parcel_no":4280001004,"MAR1":1300,"UNITMASTER_ADDRESS":"99 Example Blvd","UNITMASTER_UNIT_ID":"1","BEDROOM":1}
                    """)
            };
        });
        Services.AddTestClients(handler, "DatastoreSearch", "PackageSearch");
        JSInterop.Mode = JSRuntimeMode.Loose;
        cut = Render<MaximumAllowableRentsComponent>();
        cut.WaitForState(() => cut.FindAll("select option").Count > 0);
    }

    private static string Records(string records) => """{"success":true,"result":{"records":[""" + records + "]}}";

    [Fact]
    public void ShowsTheUpdateDateAndTheStreetNames()
    {
        // ToLocalTime treats this unspecified time as UTC, so the expected date matches whatever
        // time zone runs the test.
        Assert.Contains($"The MAR Database was updated on {new DateTime(2026, 11, 30, 12, 0, 0).ToLocalTime():M/d/yyyy}.", cut.Markup);
        // The street names are expected sorted, not in the answer's order.
        Assert.Equal(["Example Blvd", "Sample St"], cut.FindAll("select option").Select(option => option.TextContent));
        Assert.Equal("id:265721f6-12ee-4001-9657-452ddfecaf96", HttpUtility.ParseQueryString(handler.Requests.First(request => request.RequestUri!.Host == "packagesearch.test").RequestUri!.Query)["fq"]);
    }

    [Fact]
    public void ASearchOfTheStreetAsShownListsTheUnitsOfBothParcelSourcesInOrder()
    {
        // Searching house number 123 with no street picked uses Example Blvd, the first option.
        cut.Find("input[type=text]").Change("123");
        cut.Find("input[type=submit]").Click();

        // Rents are expected with a dollar sign, a thousands comma and two decimals, in the order
        // given here.
        cut.WaitForAssertion(() => Assert.Equal(
            ["1500 Demo Ave 3 $1,600.00", "99 Example Blvd 1 $1,300.00", "123 Example Blvd 2A $1,425.00", "123 Example Blvd 2B $1,450.00", "123 Example Blvd 10 $1,875.00"],
            cut.FindAll("#virtualized-table tbody tr:not([aria-hidden])").Select(row => string.Join(" ", row.Children.Take(3).Select(cell => cell.TextContent)))));
        // Both parcel sources are searched by house number and street under their own field names.
        // Then one unit query covers both parcels found, with 4280001001 listed once though both
        // sources returned it.
        var filters = handler.Requests.Select(request => HttpUtility.ParseQueryString(request.RequestUri!.Query)["filters"]).Where(filter => filter != null).ToList();
        Assert.Equal(
            ["""{"FULLSTNO":123,"SITEMASTER_ADDRESS":"Example Blvd"}""", """{"FULLSTNO":123,"UMAddress":"Example Blvd"}""", """{"parcel_no":[4280001001,4280001004]}"""],
            filters);
    }
}
