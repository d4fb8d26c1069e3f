/*
 * Looks up rent-control records for a street address and lists its units. On start it builds two
 * named HTTP clients, reads the latest resource modification date and the list of street names,
 * and preselects the first name. A search collects parcel numbers from the sites table and the
 * associated-addresses table, both filtered by the current StreetName and StreetNumber. It then
 * fetches the units on those parcels and sorts them for display. Every query builds a CKAN-style
 * query string and reads the records from `result` in the JSON reply.
 */
using Microsoft.AspNetCore.Components;
using System.Dynamic;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Blazor.Components.RentControl
{
    public partial class MaximumAllowableRentsComponent : ComponentBase
    {
        /// <summary>
        /// Supplies the named clients created in OnInitializedAsync; their base addresses are
        /// configured outside this class.
        /// </summary>
        [Inject]
        private IHttpClientFactory ClientFactory { get; set; }

        private HttpClient ClientDatastoreSearch { get; set; }
        private HttpClient ClientPackageSearch { get; set; }

        /// <summary>
        /// Holds the distinct site addresses used as street choices; empty until initialization
        /// finishes or if the request fails.
        /// </summary>
        private List<string> StreetNames { get; set; } = new();

        /// <summary>
        /// Holds the current search results, replaced with a new list at the start of each search.
        /// </summary>
        private List<Unit> Units { get; set; } = new();

        private DateTime? LatestUpdate { get; set; }

        private string StreetName { get; set; }
        /// <summary>
        /// Kept as text; the searches apply it only when int.TryParse succeeds, so blank or
        /// non-numeric input searches the whole street.
        /// </summary>
        private string StreetNumber { get; set; }

        /// <summary>
        /// Identifiers of the package and of the three datastore resources queried below.
        /// </summary>
        private readonly string CKANPackageId = "265721f6-12ee-4001-9657-452ddfecaf96";
        private readonly string CKANResourceIdAssociatedAddresses = "a1afb282-5c0c-4f03-b073-207e32a4c3e5";
        private readonly string CKANResourceIdSites = "5eba0f36-ed1c-417b-a83a-29f050507ff6";
        private readonly string CKANResourceIdUnits = "c11d1f4e-17c6-4150-a543-f57ba6f2f76e";

        protected override async Task OnInitializedAsync()
        {
            // The clients must exist before the Get methods run, because each one returns empty or
            // null when its client is null.
            ClientDatastoreSearch = ClientFactory.CreateClient("DatastoreSearch");
            ClientPackageSearch = ClientFactory.CreateClient("PackageSearch");
            LatestUpdate = await GetLatestUpdateAsync();
            StreetNames = await GetStreetNamesAsync();
            // Preselects the first street so a search has a name to filter by; null when no names
            // were loaded.
            StreetName = StreetNames.FirstOrDefault();
        }

        /// <summary>
        /// Takes the text after the first run of digits and its following whitespace. For example,
        /// "12 Main St" gives "Main St". The match is not anchored, so "Apt 5 Oak Rd" gives "Oak
        /// Rd". Null or digit-free input gives an empty string.
        /// </summary>
        private static string GetAddressName(string? address)
        {
            if (address != null)
            {
                var match = Regex.Match(address, @"(?<number>[0-9]+)\s+(?<name>.+)");
                if (match.Success)
                {
                    return match.Groups["name"].Value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the same pattern as GetAddressName but returns the digits, so "12 Main St" gives
        /// 12. Null or unmatched input gives 0, which sorts those units ahead of numbered ones.
        /// </summary>
        private static int GetAddressNumber(string? address)
        {
            if (address != null)
            {
                var match = Regex.Match(address, @"(?<number>[0-9]+)\s+(?<name>.+)");
                if (match.Success)
                {
                    return Convert.ToInt32(match.Groups["number"].Value);
                }
            }
            return 0;
        }

        /// <summary>
        /// Asks the package search for this package and returns the latest `last_modified` among
        /// its first result's resources. Resources without that value are read as null, and Max
        /// skips them. The method returns null if every resource lacks a date, if there are no
        /// results or resources, or if the request fails.
        /// </summary>
        private async Task<DateTime?> GetLatestUpdateAsync()
        {
            if (ClientPackageSearch != null)
            {
                var parameters = "?fq=id:" + CKANPackageId;
                var response = await ClientPackageSearch.GetAsync(parameters);
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadFromJsonAsync<JsonNode>();
                    if (json["result"]["results"] != null)
                    {
                        var resultArray = json["result"]["results"].AsArray();
                        if (resultArray != null && resultArray.Count > 0)
                        {
                            var resourcesArray = resultArray[0]["resources"].AsArray();
                            if (resourcesArray != null && resourcesArray.Count > 0)
                            {
                                var resourceDates = resourcesArray.Select(item => item["last_modified"]?.GetValue<DateTime?>()).ToList();
                                return resourceDates.Max();
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the parcel numbers of associated-address records that match the street, and the
        /// street number if one was given. Records without a parcel are dropped. At most 1000
        /// records are read.
        /// </summary>
        private async Task<List<long>> GetParcelByAssociatedAddressAsync()
        {
            if (ClientDatastoreSearch != null)
            {
                // The ExpandoObject serializes as a plain JSON object. For example, number "12"
                // and name "Main St" give {"FULLSTNO":12,"UMAddress":"Main St"}, and without a
                // valid number only the name key is sent.
                dynamic filters = new ExpandoObject();
                int streetNumber;
                if (int.TryParse(StreetNumber, out streetNumber))
                {
                    filters.FULLSTNO = streetNumber;
                }
                filters.UMAddress = StreetName;
                var parameters = @"?resource_id={0}&filters={1}&limit=1000";
                string filter = string.Format(parameters, CKANResourceIdAssociatedAddresses, JsonSerializer.Serialize(filters));
                var response = await ClientDatastoreSearch.GetAsync(filter);
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadFromJsonAsync<JsonNode>();
                    if (json["result"]["records"] != null)
                    {
                        return json["result"]["records"].AsArray()
                            .Select(item => JsonSerializer.Deserialize<AssociatedAddress>(item))
                            .Where(item => item.Parcel.HasValue)
                            .Select(item => item.Parcel.Value)
                            .ToList();
                    }
                }
            }
            return new List<long>();
        }

        /// <summary>
        /// Works the same way as GetParcelByAssociatedAddressAsync but against the sites resource,
        /// where the street name is matched on SITEMASTER_ADDRESS and the parcel is read from
        /// PARCEL_NO.
        /// </summary>
        private async Task<List<long>> GetParcelBySiteAsync()
        {
            if (ClientDatastoreSearch != null)
            {
                dynamic filters = new ExpandoObject();
                int streetNumber;
                if (int.TryParse(StreetNumber, out streetNumber))
                {
                    filters.FULLSTNO = streetNumber;
                }
                filters.SITEMASTER_ADDRESS = StreetName;
                var parameters = @"?resource_id={0}&filters={1}&limit=1000";
                string filter = string.Format(parameters, CKANResourceIdSites, JsonSerializer.Serialize(filters));
                var response = await ClientDatastoreSearch.GetAsync(filter);
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadFromJsonAsync<JsonNode>();
                    if (json["result"]["records"] != null)
                    {
                        return json["result"]["records"].AsArray()
                            .Select(item => JsonSerializer.Deserialize<Site>(item))
                            .Where(item => item.PARCEL_NO.HasValue)
                            .Select(item => item.PARCEL_NO.Value)
                            .ToList();
                    }
                }
            }
            return new List<long>();
        }

        /// <summary>
        /// Requests distinct SITEMASTER_ADDRESS values from the sites resource, sorted and capped
        /// at 1000. The list is sorted again locally with the default string comparer, so its order
        /// follows .NET comparison rather than the server's.
        /// </summary>
        private async Task<List<string>> GetStreetNamesAsync()
        {
            if (ClientDatastoreSearch != null)
            {
                var parameters = @"?resource_id=" + CKANResourceIdSites + "&fields=SITEMASTER_ADDRESS&distinct=true&sort=SITEMASTER_ADDRESS&limit=1000";
                var response = await ClientDatastoreSearch.GetAsync(parameters);
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadFromJsonAsync<JsonNode>();
                    if (json["result"]["records"] != null)
                    {
                        return json["result"]["records"].AsArray()
                            .Select(item => JsonSerializer.Deserialize<Site>(item))
                            .ToList()
                            .Select(item => item.SITEMASTER_ADDRESS)
                            .Order()
                            .ToList();
                    }
                }
            }
            return new List<string>();
        }

        /// <summary>
        /// Returns the first run of letters in a unit id, so "3B" gives "B". Null or letter-free
        /// input gives an empty string.
        /// </summary>
        private static string GetUnitLetters(string? unit)
        {
            if (unit != null)
            {
                var match = Regex.Match(unit, @"(?<letters>[A-Za-z]+)");
                if (match.Success)
                {
                    return match.Groups["letters"].Value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the first run of digits in a unit id, so "3B" gives 3. Null or digit-free input
        /// gives 0.
        /// </summary>
        private static int GetUnitNumber(string? unit)
        {
            if (unit != null)
            {
                var match = Regex.Match(unit, @"(?<number>[0-9]+)");
                if (match.Success)
                {
                    return Convert.ToInt32(match.Groups["number"].Value);
                }
            }
            return 0;
        }

        private async Task OnClickSearch()
        {
            // Cleared first so that results from an earlier search do not remain when this search
            // finds no parcels or a request fails.
            Units = new List<Unit>();
            var parcelsBySite = await GetParcelBySiteAsync();
            // Union merges the parcels from both tables and drops duplicates, so a parcel found in
            // both is queried once.
            var parcels = parcelsBySite.Union(await GetParcelByAssociatedAddressAsync()).ToList();
            if (parcels.Count() > 0)
            {
                if (ClientDatastoreSearch != null)
                {
                    // Passing the list as the filter value asks for units on any of these parcels;
                    // at most 1000 units come back.
                    var query = new { parcel_no = parcels };
                    var parameters = "?resource_id=" + CKANResourceIdUnits + "&filters=" + JsonSerializer.Serialize(query) + "&limit=1000";
                    var response = await ClientDatastoreSearch.GetAsync(parameters);
                    if (response.IsSuccessStatusCode)
                    {
                        var json = await response.Content.ReadFromJsonAsync<JsonNode>();
                        if (json["result"]["records"] != null)
                        {
                            // A null JSON record becomes an empty Unit so the sort keys still
                            // work. Units are ordered by street name, then street number, then
                            // unit number, then unit letters. Comparing numbers rather than text
                            // puts "3B" before "10A".
                            Units = json["result"]["records"].AsArray()
                                .Select(item => JsonSerializer.Deserialize<Unit>(item) ?? new Unit())
                                .OrderBy(item => GetAddressName(item.UNITMASTER_ADDRESS))
                                .ThenBy(item => GetAddressNumber(item.UNITMASTER_ADDRESS))
                                .ThenBy(item => GetUnitNumber(item.UNITMASTER_UNIT_ID))
                                .ThenBy(item => GetUnitLetters(item.UNITMASTER_UNIT_ID))
                                .ToList();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Property names match the record field names exactly because System.Text.Json matches
        /// names case-sensitively by default; this applies to all three record classes.
        /// </summary>
        private class Site
        {
            public long? PARCEL_NO { get; set; }
            public int? FULLSTNO { get; set; }
            public string? SITEMASTER_ADDRESS { get; set; }
            public int? ZIP { get; set; }
            public string? CITYAREA { get; set; }
        }

        /// <summary>
        /// Maps a record from the associated-addresses resource; only Parcel is read after
        /// deserialization.
        /// </summary>
        private class AssociatedAddress
        {
            public int? _id { get; set; }
            public int? siteaddress { get; set; }
            public string? SMAddress { get; set; }
            public int? FULLSTNO { get; set; }
            public string? UMAddress { get; set; }
            public long? Parcel { get; set; }
        }

        /// <summary>
        /// Maps a record from the units resource; UNITMASTER_ADDRESS and UNITMASTER_UNIT_ID supply
        /// the sort keys in OnClickSearch.
        /// </summary>
        private class Unit
        {
            public int? _id { get; set; }
            public long? parcel_no { get; set; }
            public string? UNIT_ID { get; set; }
            public int? MAR1 { get; set; }
            public string? UNITMASTER_ADDRESS { get; set; }
            public string? UNITMASTER_UNIT_ID { get; set; }
            public int? BEDROOM { get; set; }
            public DateTime? effectivedate { get; set; }
        }
    }
}
