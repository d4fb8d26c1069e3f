/*
 * Renders an address search box and a results table, and looks up runoff mitigation sites whose
 * street address starts with the typed text by querying an ArcGIS feature service. On
 * initialization it builds the address regex, creates the named ArcGIS client and fetches an
 * access token from the host's own API, and a search runs only when all three are present. A
 * search is triggered by changing the input or clicking the button. It sets Loading, sends the
 * query, maps the returned features to Attributes rows and clears Loading. The render tree then
 * shows a loading row, result rows or a blank row based on that shared state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;


namespace Blazor.Components
{
    public class UrbanRunoffMitigationLocations : ComponentBase
    {

        [Inject]
        private IHttpClientFactory? ClientFactory { get; set; }
       
        [Inject]
        private HttpClient? httpClient { get; set; }
        /// <summary>
        /// Runs once before the first render. If the token request fails, AccessToken stays null
        /// and PerformSearch skips its query while it remains null.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Requires digits, a space, then at least one more character: "123 Main" matches,
            // while "Main" or "123" alone do not. IsMatch looks anywhere in the string, so "Apt 4
            // B" also matches.
            Pattern = new Regex("[0-9]+ .+");
            ClientArcGIS = ClientFactory.CreateClient("ArcGIS");

            HttpResponseMessage response = await httpClient.GetAsync("/api/urban-runoff-token");
            if (response.IsSuccessStatusCode)
            {

                // The body is kept as the raw token string; it is not parsed as JSON.
                AccessToken = await response.Content.ReadAsStringAsync();

            }
        }

        public string? Address { get; set; }

         /// <summary>
         /// Shape of a JSON token response whose access_token field maps to AccessToken.
         /// </summary>
         public class EsriAuthResult
        {
            [JsonPropertyName("access_token")]
            public string? AccessToken { get; set; }
        }

        /// <summary>
        /// Lazily evaluated projection of the last search's features; null means no matches or a
        /// failed request.
        /// </summary>
        public IEnumerable<Attributes>? Results { get; set; }

        private async Task PerformSearch()

        {
            Loading = true;
            // Only an address matching Pattern is sent. Otherwise Results keeps its previous value
            // and Loading is simply set and cleared.
            if ((AccessToken != null) && (Pattern != null) && (ClientArcGIS != null) && (Address != null) && (Pattern.IsMatch(Address)))

            {
                // Single quotes are doubled so the address stays inside the quoted SQL literal,
                // then the whole value is percent-encoded; for example, O'Neil becomes
                // O%27%27Neil.
                string safeAddress = Uri.EscapeDataString(Address.Replace("'", "''"));
                // The where clause decodes to Street_Add LIKE '<address>%', where %27 is a quote
                // and %25 the wildcard, so it matches addresses that start with the input. Only
                // Street_Add and LID_Type are requested, without geometry, and the token travels
                // in the query string.
                string query = $"ORGANIZATION_ID/arcgis/rest/services/PrivatelyOwnedUrbanRunoffMitigationBMPs/FeatureServer/0/query?where=Street_Add+LIKE+%27{safeAddress}%25%27&resultType=none&outFields=Street_Add%2CLID_Type&returnGeometry=false&f=pjson&token={AccessToken}";

                try
                {
                    HttpResponseMessage response = await ClientArcGIS.GetAsync(query);


                    if (response.IsSuccessStatusCode)
                    {
                        EsriResult? esriResult = await response.Content.ReadFromJsonAsync<EsriResult>();

                        // An empty feature list is handled like a failed response: Results becomes
                        // null and the table shows a blank row.
                        if ((esriResult?.Features != null) && (esriResult.Features.Any()))
                        {
                            Results = esriResult.Features.Select(item => item.Attributes);
                        }
                        else { Results = null; }
                    }
                    else { Results = null; }
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is System.Text.Json.JsonException)
                {
                    // Only network and JSON errors are caught here, and they clear the results;
                    // other exception types are not handled in this method.
                    Results = null;
                }
            }



            Loading = false;
        }

        /// <summary>
        /// Builds the markup by hand. The integer sequence numbers let the renderer match elements
        /// between renders when diffing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "input-group");
            builder.AddMarkupContent(2, "<label>Address:&nbsp;</label>");

            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "class", "form-control");
            builder.AddAttribute(5, "placeholder", "123 Main");
            builder.AddAttribute(6, "value", BindConverter.FormatValue(Address));
            // On change, the typed value is stored in Address and a search runs at once, so the
            // button is not needed after editing.
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, async (string? value) =>
            {
                Address = value;
                await PerformSearch();
            }, Address));
            // Tells the renderer that this binder updates the value attribute, so it does not
            // overwrite the user's text on re-render.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "input-group-append");
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "id", "q-button");
            builder.AddAttribute(13, "class", "btn btn-primary btn-sm");
            builder.AddAttribute(14, "type", "button");
            // Clicking reruns the search with the current Address.
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PerformSearch));
            builder.AddMarkupContent(16, "<span class=\"material-icons\"> search </span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(18, "<p>&nbsp;</p>");

            builder.OpenElement(19, "table");
            builder.AddAttribute(20, "border", "1");
            builder.AddAttribute(21, "cellpadding", "5");
            builder.AddMarkupContent(22, "<thead><tr><th>Address</th><th>Type</th></tr></thead>");
            builder.OpenElement(23, "tbody");

            // Loading takes priority. Rows appear only while Address still matches Pattern, so
            // earlier Results are hidden once the input no longer matches.
            if (Loading)
            {
                builder.AddMarkupContent(24, "<tr><td colspan=\"3\">Loading...</td></tr>");
            }
            else if ((Pattern != null) && !string.IsNullOrWhiteSpace(Address) && Pattern.IsMatch(Address))
            {
                if ((Results != null) && Results.Any())
                {
                    foreach (Attributes location in Results)
                    {
                        builder.OpenElement(25, "tr");
                        builder.OpenElement(26, "td");
                        builder.AddContent(27, location.Street_Add);
                        builder.CloseElement();
                        builder.OpenElement(29, "td");
                        builder.AddContent(30, location.LID_Type);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.AddMarkupContent(31, "<tr><td colspan=\"3\">&nbsp;</td></tr>");
                }
            }
            else
            {
                builder.AddMarkupContent(32, "<tr><td colspan=\"3\">&nbsp;</td></tr>");
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        public class AttributeContainer
        {
            public Attributes? Attributes { get; set; }
        }
        /// <summary>
        /// One feature's fields, matching the outFields requested in the query.
        /// </summary>
        public class Attributes
        {
            public string? Street_Add { get; set; }
            public string? LID_Type { get; set; }
        }

        /// <summary>
        /// Deserialization target for the query response; the search reads only Features.
        /// </summary>
        public class EsriResult
        {
            public string? ObjectIdFieldName { get; set; }
            public UniqueIdField? UniqueIdField { get; set; }
            public IEnumerable<AttributeContainer>? Features { get; set; }
        }

        public string? AccessToken { get; set; }
        public HttpClient? ClientArcGIS { get; set; }
        /// <summary>
        /// Set at the start of a search and cleared at its end; it selects the loading row in the
        /// table.
        /// </summary>
        public bool Loading { get; set; }
        public Regex? Pattern { get; set; }

        public class UniqueIdField
        {
            public string? Name { get; set; }
            public bool? IsSystemMaintained { get; set; }
        }
    }
}
