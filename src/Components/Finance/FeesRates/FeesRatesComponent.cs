/*
 * Provides a fees and rates lookup that queries a remote datastore over HTTP and shows the results
 * in a virtualized table, with a detail view and a CSV export. Initialization creates two named
 * HTTP clients and then calls Clear, which fills the department, category and activity dropdowns
 * with distinct values. Each dropdown or keyword change updates the shared selection properties,
 * narrows the lists below it, and then reruns the result query. Keyword searches go through a SQL
 * endpoint using the url field that KeywordsChanged builds, while the other searches send a JSON
 * filter object. The component builds its markup by hand in BuildRenderTree, and every handler
 * writes into the same state that the markup is rendered from.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Dynamic;
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Net.Http.Headers;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Blazor.Components.Finance.FeesRates;

public class FeesRatesComponent : ComponentBase
{
    [Inject]
    IHttpClientFactory ClientFactory { get; set; }
    /// <summary>
    /// SQL search URL built by KeywordsChanged and reused by ExecuteSQLQuery, which appends filters
    /// to it. Only KeywordsChanged assigns it, so it stays null until keywords have been entered
    /// once.
    /// </summary>
    string url;
    /// <summary>
    /// Both clients must exist before Clear runs, because Clear issues the first request for the
    /// dropdown values.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        ClientDatastoreSearch = ClientFactory.CreateClient("DatastoreSearch");
        ClientDatastoreSearchSql = ClientFactory.CreateClient("DatastoreSearchSQL");
        await Clear();
    }
    public HttpClient ClientDatastoreSearch { get; set; }
    public HttpClient ClientDatastoreSearchSql { get; set; }
    /// <summary>
    /// These three lists feed the dropdowns and start empty. Each handler replaces a list wholesale
    /// with distinct, non-blank, sorted values taken from a response.
    /// </summary>
    private IEnumerable<string> Activities { get; set; } = new List<string>().Order();
    private IEnumerable<string> Categories { get; set; } = new List<string>().Order();
    private IEnumerable<string> Departments { get; set; } = new List<string>().Order();
    /// <summary>
    /// Current result rows, shared by the table, the CSV export and row selection. It is replaced
    /// and never appended to.
    /// </summary>
    private List<FeeOrRate> FeeOrRates { get; set; } = new List<FeeOrRate>();
    /// <summary>
    /// An activity is the narrowest filter, so changing it narrows no other list and only reruns
    /// the query.
    /// </summary>
    private async Task ActivityChanged(string value)
    {
        SelectedActivity = value;
        await ExecuteQuery();
    }
    /// <summary>
    /// Changing the category clears the activity, because the old activity may not exist under the
    /// new category. It then reloads the activities that match the category and the department.
    /// </summary>
    private async Task CategoryChanged(string value)
    {
        SelectedCategory = value;
        SelectedActivity = string.Empty;
        // Only non-empty selections become properties, so an empty selection adds no filter. With
        // no selection at all the object serializes as {} and nothing is filtered.
        dynamic searchParams = new ExpandoObject();
        if (!string.IsNullOrEmpty(SelectedCategory))
        {
            searchParams.category = SelectedCategory;
        }
        if (!string.IsNullOrEmpty(SelectedDepartment))
        {
            searchParams.department = SelectedDepartment;
        }
        var searchResult = await ClientDatastoreSearch.GetAsync($"?resource_id={CKANResourceId}&fields=activity&distinct=true&filters={Uri.EscapeDataString(JsonSerializer.Serialize(searchParams))}");
        if (searchResult.IsSuccessStatusCode)
        {
            var searchContent = await searchResult.Content.ReadFromJsonAsync<QueryContent>();
            if (searchContent?.Result?.Records != null)
            {
                // The distinct request returns one record per combination, so grouping by activity
                // removes the repeats. Blank values are dropped so no empty option appears after
                // the "search all" option.
                Activities = searchContent.Result.Records.GroupBy(item => item.Activity).Select(group => group.Key).Where(item => !string.IsNullOrWhiteSpace(item)).Order();
            }
        }
        await ExecuteQuery();
    }
    /// <summary>
    /// Department is the widest dropdown. Changing it resets category and activity, then reloads
    /// both lists for that department.
    /// </summary>
    private async Task DepartmentChanged(string value)
    {
        SelectedDepartment = value;
        SelectedCategory = string.Empty;
        SelectedActivity = string.Empty;
        dynamic searchParams = new ExpandoObject();
        if (!string.IsNullOrEmpty(SelectedDepartment))
        {
            searchParams.department = SelectedDepartment;
        }
        var searchResult = await 
            ClientDatastoreSearch.GetAsync($"?resource_id={CKANResourceId}&fields=category,activity&distinct=true&filters={Uri.EscapeDataString(JsonSerializer.Serialize(searchParams))}");
        if (searchResult.IsSuccessStatusCode)
        {
            var searchContent = await searchResult.Content.ReadFromJsonAsync<QueryContent>();
            if (searchContent?.Result?.Records != null)
            {
                Activities = searchContent.Result.Records.GroupBy(item => item.Activity).Select(group => group.Key).Where(item => !string.IsNullOrWhiteSpace(item)).Order();
                Categories = searchContent.Result.Records.GroupBy(item => item.Category).Select(group => group.Key).Where(item => !string.IsNullOrWhiteSpace(item)).Order();
            }
        }
        await ExecuteQuery();
    }
    /// <summary>
    /// A keyword change resets all three dropdowns and rebuilds the SQL URL. It repopulates every
    /// list from the keyword matches, then loads the results through ExecuteSQLQuery.
    /// </summary>
    private async Task KeywordsChanged(string value)
    {
        Keywords = value;
        // The text is split on single spaces. Consecutive spaces, or empty input, give an empty
        // keyword whose clause is LIKE '%%', and that clause matches every non-null keywords
        // value.
        string[] keywordsArray = Keywords.Split(' ');
        SelectedDepartment = string.Empty;
        SelectedCategory = string.Empty;
        SelectedActivity = string.Empty;
        StringBuilder keywordsStatement = new StringBuilder();
        for (int i = 0; i < keywordsArray.Length; i++)
        {
            // Each single quote is doubled so the keyword stays inside its SQL string literal, as
            // SQL string syntax requires.
            string keyword = keywordsArray[i].Replace("'", "''");
            // Keywords are joined with OR and compared case-insensitively. For example, "pool
            // rental" becomes LOWER("keywords") LIKE LOWER('%pool%') OR LOWER("keywords") LIKE
            // LOWER('%rental%').
            keywordsStatement.Append($"LOWER(\"keywords\") LIKE LOWER('%{keyword}%')");
            if (i < keywordsArray.Length - 1)
            {
                keywordsStatement.Append(" OR ");
            }
        }

        // The whole SQL text is URL-escaped as one value. The resource identifier is quoted so it
        // can serve as the table name.
        url = $"?sql={Uri.EscapeDataString($"SELECT * from \"{CKANResourceId}\" where {keywordsStatement.ToString()}")}" +
            "&fields=department,category,activity";
        var searchResult = await ClientDatastoreSearchSql.GetAsync(url);
        if (searchResult.IsSuccessStatusCode)
        {
            // Only deserialization is guarded here. A failed GetAsync still throws, and a
            // non-success status leaves the lists unchanged.
            try
            {
                var searchContent = await searchResult.Content.ReadFromJsonAsync<QueryContent>();
                if (searchContent?.Result?.Records != null)
                {
                    Activities = searchContent.Result.Records.GroupBy(item => item.Activity).Select(group => group.Key).Where(item => !string.IsNullOrWhiteSpace(item)).Order();
                    Categories = searchContent.Result.Records.GroupBy(item => item.Category).Select(group => group.Key).Where(item => !string.IsNullOrWhiteSpace(item)).Order();
                    Departments = searchContent.Result.Records.GroupBy(item => item.Department).Select(group => group.Key).Where(item => !string.IsNullOrWhiteSpace(item)).Order();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.InnerException);
                Console.WriteLine(ex.InnerException?.Message);
            }
        }
        // The selections were just cleared, so ExecuteSQLQuery adds no filters on this call.
        await ExecuteSQLQuery();
    }
    /// <summary>
    /// With keywords present, the SQL search runs first. ExecuteQuery then runs in every case, and
    /// when it succeeds its datastore results replace whatever the SQL search loaded.
    /// </summary>
    private async Task Search()
    {
        if (!string.IsNullOrWhiteSpace(Keywords))
        {
            await ExecuteSQLQuery();
        }
        await ExecuteQuery();
    }
    private IEnumerable<FilterColumns> FilterValues { get; set; }
    /// <summary>
    /// Resets keywords and selections to empty strings rather than null, and BuildRenderTree relies
    /// on that. It reloads all three lists unfiltered and empties the results, whether or not the
    /// request succeeds.
    /// </summary>
    private async Task Clear()
    {
        Keywords = string.Empty;
        SelectedDepartment = string.Empty;
        SelectedCategory = string.Empty;
        SelectedActivity = string.Empty;
        var searchResult = await ClientDatastoreSearch.GetAsync("?resource_id=" + CKANResourceId + "&fields=department,category,activity&distinct=true");
        if (searchResult.IsSuccessStatusCode)
        {
            var searchContent = await searchResult.Content.ReadFromJsonAsync<QueryContent>();
            if (searchContent?.Result?.Records != null)
            {
                Activities = searchContent.Result.Records.GroupBy(item => item.Activity).Select(group => group.Key).Where(item => !string.IsNullOrWhiteSpace(item)).Order();
                Categories = searchContent.Result.Records.GroupBy(item => item.Category).Select(group => group.Key).Where(item => !string.IsNullOrWhiteSpace(item)).Order();
                Departments = searchContent.Result.Records.GroupBy(item => item.Department).Select(group => group.Key).Where(item => !string.IsNullOrWhiteSpace(item)).Order();
            }
        }
        FeeOrRates = new List<FeeOrRate>();
    }
    private string Keywords { get; set; }
    private string SelectedActivity { get; set; }
    private string SelectedCategory { get; set; }
    private string SelectedDepartment { get; set; }
    /// <summary>
    /// Sends a datastore search with free-text q and a JSON filter object, capped at 2000 rows. For
    /// example, with department "Parks" and category "Rentals" it sends
    /// filters={"category":"Rentals","department":"Parks"}, escaped. With no keywords and no
    /// selections it sends nothing and empties the results.
    /// </summary>
    private async Task ExecuteQuery()
    {
        // Any open detail view is cleared, because it refers to a row from the previous result
        // set.
        SelectedFeeRate = null;
        if (!string.IsNullOrWhiteSpace(Keywords) || !string.IsNullOrEmpty(SelectedActivity) || !string.IsNullOrEmpty(SelectedCategory) || !string.IsNullOrEmpty(SelectedDepartment))
        {
            string searchString = "?resource_id=" + CKANResourceId + "&limit=2000";
            if (!string.IsNullOrWhiteSpace(Keywords))
            {
                searchString += "&q=" + Uri.EscapeDataString(Keywords);
            }
            // The filter object is built in the same way as in the dropdown handlers, so the
            // result query matches the narrowed lists.
            if (!string.IsNullOrEmpty(SelectedActivity) || !string.IsNullOrEmpty(SelectedCategory) || !string.IsNullOrEmpty(SelectedDepartment))
            {
                dynamic searchParams = new ExpandoObject();
                if (!string.IsNullOrEmpty(SelectedActivity))
                {
                    searchParams.activity = SelectedActivity;
                }
                if (!string.IsNullOrEmpty(SelectedCategory))
                {
                    searchParams.category = SelectedCategory;
                }
                if (!string.IsNullOrEmpty(SelectedDepartment))
                {
                    searchParams.department = SelectedDepartment;
                }
                searchString += $"&filters={Uri.EscapeDataString(JsonSerializer.Serialize(searchParams))}";
            }
            var searchResult = await ClientDatastoreSearch.GetAsync(searchString);
            if (searchResult.IsSuccessStatusCode)
            {
                try
                {
                    var searchContent = await searchResult.Content.ReadFromJsonAsync<QueryContent>();
                    if (searchContent?.Result?.Records != null)
                    {
                        // The records are copied into a list, so the table and the CSV enumerate
                        // them without re-reading the response.
                        FeeOrRates = searchContent.Result.Records.ToList();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.InnerException);
                    Console.WriteLine(ex.InnerException?.Message);
                }
            }
        }
        else
        {
            FeeOrRates = new List<FeeOrRate>();
        }
    }
    /// <summary>
    /// Reuses the SQL URL from KeywordsChanged and appends the current dropdown selections as a
    /// JSON filters parameter. Blank keywords empty the results without making a request.
    /// </summary>
    private async Task ExecuteSQLQuery()
    {
        SelectedFeeRate = null;
        if (!string.IsNullOrWhiteSpace(Keywords))
        {
            string filters = string.Empty;
            if (!string.IsNullOrEmpty(SelectedActivity) || !string.IsNullOrEmpty(SelectedCategory) || !string.IsNullOrEmpty(SelectedDepartment))
            {
                dynamic searchParams = new ExpandoObject();
                if (!string.IsNullOrEmpty(SelectedActivity))
                {
                    searchParams.activity = SelectedActivity;
                }
                if (!string.IsNullOrEmpty(SelectedCategory))
                {
                    searchParams.category = SelectedCategory;
                }
                if (!string.IsNullOrEmpty(SelectedDepartment))
                {
                    searchParams.department = SelectedDepartment;
                }
                filters = $"&filters={Uri.EscapeDataString(JsonSerializer.Serialize(searchParams))}";
            }
            // This depends on url having been built earlier by KeywordsChanged. The keyword text
            // itself is not read again here.
            var searchResult = await ClientDatastoreSearchSql.GetAsync(url + filters);
            if (searchResult.IsSuccessStatusCode)
            {
                try
                {
                    var searchContent = await searchResult.Content.ReadFromJsonAsync<QueryContent>();
                    if (searchContent?.Result?.Records != null)
                    {
                        FeeOrRates = searchContent.Result.Records.ToList();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.InnerException);
                    Console.WriteLine(ex.InnerException?.Message);
                }
            }
        }
        else
        {
            FeeOrRates = new List<FeeOrRate>();
        }
    }
    
    string CKANResourceId = "23515f81-c6e3-4f71-9447-ab570d95d0b6";
    /// <summary>
    /// Maps one dataset record. Properties without a JsonPropertyName attribute bind through
    /// ReadFromJsonAsync's web defaults, which match names case-insensitively, so "department"
    /// fills Department. Responses to the distinct-value requests fill only the requested columns
    /// and leave the rest null.
    /// </summary>
    public class FeeOrRate
    {
        [JsonPropertyName("_id")]
        public int Id { get; set; }
        public string Department { get; set; }
        public string Division { get; set; }
        public string Category { get; set; }
        public string Activity { get; set; }
        public string Keywords { get; set; }
        [JsonPropertyName("fee_name_description")]
        public string FeeNameDescription { get; set; }
        public string Fee { get; set; }
        [JsonPropertyName("fee_other")]
        public string FeeOther { get; set; }
        public string Unit { get; set; }
        [JsonPropertyName("additional_fee")]
        public string AdditionalFee { get; set; }
        [JsonPropertyName("additional_fee_unit")]
        public string AdditionalFeeUnit { get; set; }
        public string Deposit { get; set; }
        [JsonPropertyName("rate_tier")]
        public string RateTier { get; set; }
        public string Comments { get; set; }
        [JsonPropertyName("external_links")]
        public string ExternalLinks { get; set; }
        public string Notes { get; set; }

        /// <summary>
        /// Formats a numeric fee as currency, or returns null so that nothing is shown. Values of
        /// at least 1 keep two decimals, so "12.5" becomes "$12.50". Values between 0 and 1 keep
        /// four decimals, so "0.125" becomes "$0.1250". Zero, negative, blank or non-numeric input
        /// gives null.
        /// </summary>
        public string ParseCurrencyFields(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return null;
            }
            decimal decimalVal;
            // TryParse uses the current culture. Text such as "varies" fails the parse and returns
            // null instead of throwing.
            if (decimal.TryParse(input, out decimalVal))
            {
                if (decimalVal >= 1)
                {
                    return string.Format("${0:0.00}", decimalVal);
                } else if (decimalVal > 0) {
                    return string.Format("${0:0.0000}", decimalVal);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }
    private class FilterColumns
    {
        public string Department { get; set; }
        public string Category { get; set; }
        public string Activity { get; set; }
    }
    /// <summary>
    /// Matches the response envelope, whose records sit under result.records. A missing level
    /// deserializes to null, and callers check for that with ?. before using the records.
    /// </summary>
    private class QueryContent
    {
        [JsonPropertyName("result")]
        public QueryContentResult Result { get; set; }
    }
    private class QueryContentResult
    {
        [JsonPropertyName("records")]
        public IEnumerable<FeeOrRate> Records { get; set; }
    }
    #region Details View

    /// <summary>
    /// Row shown in the detail table. Every result query resets it to null, which hides the detail
    /// table.
    /// </summary>
    public FeeOrRate SelectedFeeRate { get; set; }
    private ElementReference DetailTable { get; set; }

    /// <summary>
    /// Task.Delay yields so the component re-renders with the new selection and captures the detail
    /// table's reference. Without that pause, FocusAsync could run against an element that has not
    /// been rendered yet.
    /// </summary>
    private async Task SelectFeeRate(EventArgs e, FeeOrRate feeOrRate)
    {
        SelectedFeeRate = feeOrRate;
        await Task.Delay(1);
        await DetailTable.FocusAsync();
    }
    #endregion
    #region Export CSV

    /// <summary>
    /// Builds the current results as CSV with CRLF line endings, sorted by fee name, and returns it
    /// as a base64 UTF-8 data URI so a plain link can download it. It runs on every render that has
    /// results, so the export always matches the table.
    /// </summary>
    private string CSV()
    {
        StringBuilder sb = new StringBuilder();

        // The regex captures the first href attribute value in the notes, so a notes cell holding
        // a link exports only its target address.
        string regex = @$"href=""([^""]+)""";

        sb.Append(" Department, Division, Category, Fee Name, Fee, Fee Other, Unit, Notes");
        sb.Append("\r\n");

        foreach (var item in FeeOrRates.OrderBy(item => item.FeeNameDescription))
        {
            string notes = item.Notes;
            Match itemMatch = Regex.Match(notes ?? string.Empty, regex);
            List<string> fields = new List<string> { };
            if (itemMatch.Success)
            {
                notes = itemMatch.Groups[1].Value;
            }
            fields.Add(item.Department);
            fields.Add(item.Division);
            fields.Add(item.Category);
            fields.Add(item.FeeNameDescription);
            // The fee is exported with the same currency formatting as the table. A zero or
            // non-numeric fee therefore becomes an empty cell.
            fields.Add(item.ParseCurrencyFields(item.Fee));
            fields.Add(item.FeeOther);
            fields.Add(item.Unit);
            fields.Add(notes);

            // Fields containing a comma, quote, CR or LF are wrapped in quotes with their inner
            // quotes doubled, so Say "hi", ok becomes "Say ""hi"", ok". Null fields join as empty
            // cells.
            sb.Append(String.Join(',',fields.Select(field => field != null && field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? $"\"{field.Replace("\"", "\"\"")}\"" : field).ToArray()));
            sb.Append("\r\n");
        }
        return "data:text/csv;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(sb.ToString()));
    }
    #endregion
    #region Layout

    /// <summary>
    /// Builds the markup by hand with fixed sequence numbers so the renderer can diff one render
    /// against the next. Reusing a number for a different element would confuse that diffing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The selections are null until Clear assigns empty strings, and nothing is rendered until
        // then.
        if (SelectedActivity == null || SelectedCategory == null || SelectedDepartment == null)
        {
            return;
        }
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form");
        builder.AddAttribute(2, "id", "tableFeeLookup");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "form-group");
        builder.AddMarkupContent(5, "<label for=\"inputKeywords\">Keywords</label>");
        builder.OpenElement(6, "input");
        builder.AddAttribute(7, "type", "text");
        builder.AddAttribute(8, "class", "form-control");
        builder.AddAttribute(9, "id", "inputKeywords");
        builder.AddAttribute(10, "placeholder", "e.g. ''permit''");
        builder.AddAttribute(11, "value", BindConverter.FormatValue(Keywords));
        // The binder converts the input's string value and calls KeywordsChanged on the change
        // event. SetUpdatesAttributeName tells the renderer that this event updates the value
        // attribute.
        builder.AddAttribute(12, "onchange", EventCallback.Factory.CreateBinder(this, KeywordsChanged, Keywords));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        // Each dropdown is given one outer sequence number, and AddFilterSelect opens a region for
        // it so its inner numbers can restart at 0.
        AddFilterSelect(builder, 13, "selectDepartment", "Department", "-- Search All Departments --", SelectedDepartment, Departments, DepartmentChanged);
        AddFilterSelect(builder, 14, "selectCategory", "Category", "-- Search All Categories --", SelectedCategory, Categories, CategoryChanged);
        AddFilterSelect(builder, 15, "selectActivity", "Activity", "-- Search All Activities --", SelectedActivity, Activities, ActivityChanged);

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "form-group");
        builder.OpenElement(18, "button");
        builder.AddAttribute(19, "type", "button");
        builder.AddAttribute(20, "id", "searchButton");
        builder.AddAttribute(21, "class", "btn btn-primary");
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Search));
        builder.AddContent(23, "Search");
        builder.CloseElement();
        builder.AddMarkupContent(24, " &nbsp; ");
        builder.OpenElement(25, "button");
        builder.AddAttribute(26, "type", "button");
        builder.AddAttribute(27, "id", "resetButton");
        builder.AddAttribute(28, "class", "btn btn-default");
        builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Clear));
        builder.AddContent(30, "Clear");
        builder.CloseElement();
        builder.AddMarkupContent(31, " &nbsp; ");
        // The fee schedule link appears only when a department is chosen, and the department name
        // forms both the PDF path and the file name.
        if (!string.IsNullOrEmpty(SelectedDepartment))
        {
            builder.OpenElement(32, "a");
            builder.AddAttribute(33, "id", "PDFDownloadLink");
            builder.AddAttribute(34, "href", "https://www.city.example/media/Fees%20and%20Rates/" + SelectedDepartment + ".pdf");
            builder.AddAttribute(35, "target", "_blank");
            builder.AddAttribute(36, "class", "btn btn-secondary");
            // Spaces in the download name become hyphens, so "Parks and Recreation" saves as
            // "Parks-and-Recreation.pdf".
            builder.AddAttribute(37, "download", SelectedDepartment.Replace(" ", "-") + ".pdf");
            builder.AddMarkupContent(38, "<img src=\"/City.Theme/Icons/pdf (White).png\" style=\"border-style: none; width: 24px;\" alt=\"Download...\">&nbsp;Fee Schedule");
            builder.CloseElement();
        }
        builder.CloseElement();

        // The table and the export link appear only when there are results, so an empty search
        // shows only the form.
        if (FeeOrRates.Count > 0)
        {
            builder.OpenElement(39, "table");
            builder.AddAttribute(40, "id", "virtualized-table");
            builder.AddAttribute(41, "class", "table table-responsive table-striped");
            builder.AddAttribute(42, "style", "height: 640px; overflow-y: scroll;white-space: nowrap;");
            builder.AddMarkupContent(43, "<thead style=\"position: sticky; top: 0; background-color: silver\"><tr><th>Fee Name/Description</th><th>Fee</th><th>Fee Other</th><th>Unit</th></tr></thead>");
            builder.OpenElement(44, "tbody");
            // Virtualize renders only the visible rows. ItemSize 30 matches the 30px row height
            // set in RenderFeeRow, and the tr spacers keep the tbody markup valid.
            builder.OpenComponent<Virtualize<FeeOrRate>>(45);
            builder.AddAttribute(46, "Items", FeeOrRates);
            builder.AddAttribute(47, "ItemSize", 30f);
            builder.AddAttribute(48, "SpacerElement", "tr");
            builder.AddAttribute(49, "ChildContent", new RenderFragment<FeeOrRate>(RenderFeeRow));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(50, "p");
            builder.OpenElement(51, "a");
            builder.AddAttribute(52, "href", CSV());
            builder.AddAttribute(53, "download", "fees-or-rates-export.csv");
            builder.AddContent(54, "Export Current Table");
            builder.CloseElement();
            builder.CloseElement();
        }

        // The detail table has tabindex -1 so that SelectFeeRate can focus it from code without
        // adding it to the tab order.
        if (SelectedFeeRate != null)
        {
            builder.OpenElement(55, "table");
            builder.AddAttribute(56, "class", "table table-bordered");
            builder.AddAttribute(57, "tabindex", "-1");
            builder.AddElementReferenceCapture(58, value => DetailTable = value);
            builder.OpenElement(59, "tbody");
            AddDetailRow(builder, 60, "Department", SelectedFeeRate.Department, SelectedFeeRate.Department);
            AddDetailRow(builder, 61, "Division", SelectedFeeRate.Division, SelectedFeeRate.Division);
            AddDetailRow(builder, 62, "Category", SelectedFeeRate.Category, SelectedFeeRate.Category);
            AddDetailRow(builder, 63, "Activity", SelectedFeeRate.Activity, SelectedFeeRate.Activity);
            AddDetailRow(builder, 64, "Keywords", SelectedFeeRate.Keywords, SelectedFeeRate.Keywords);
            AddDetailRow(builder, 65, "Fee Name / Description", SelectedFeeRate.FeeNameDescription, SelectedFeeRate.FeeNameDescription);
            AddDetailRow(builder, 66, "Fee", SelectedFeeRate.Fee, SelectedFeeRate.ParseCurrencyFields(SelectedFeeRate.Fee));
            AddDetailRow(builder, 67, "Fee Other", SelectedFeeRate.FeeOther, SelectedFeeRate.FeeOther);
            AddDetailRow(builder, 68, "Unit", SelectedFeeRate.Unit, SelectedFeeRate.Unit);
            AddDetailRow(builder, 69, "Additional Fee", SelectedFeeRate.AdditionalFee, SelectedFeeRate.ParseCurrencyFields(SelectedFeeRate.AdditionalFee));
            AddDetailRow(builder, 70, "Additional Fee Unit", SelectedFeeRate.AdditionalFeeUnit, SelectedFeeRate.AdditionalFeeUnit);
            AddDetailRow(builder, 71, "Deposit", SelectedFeeRate.Deposit, SelectedFeeRate.ParseCurrencyFields(SelectedFeeRate.Deposit));
            AddDetailRow(builder, 72, "Rate Tier", SelectedFeeRate.RateTier, SelectedFeeRate.RateTier);
            AddDetailRow(builder, 73, "Comments", SelectedFeeRate.Comments, SelectedFeeRate.Comments);
            AddDetailRow(builder, 74, "External Links", SelectedFeeRate.ExternalLinks, SelectedFeeRate.ExternalLinks);
            AddDetailRow(builder, 75, "Notes", SelectedFeeRate.Notes, SelectedFeeRate.Notes, true);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.AddMarkupContent(76, "<p>View the complete <a href=\"https://data.city.example/dataset/fees-and-rates/resource/23515f81-c6e3-4f71-9447-ab570d95d0b6\">Fees & Rates dataset</a></p>");
        builder.CloseElement();
    }

    /// <summary>
    /// Renders a labelled select bound to the given selection, with a leading option for no filter.
    /// Handlers treat the empty string as no filter. The region keeps these inner sequence numbers
    /// apart from the caller's.
    /// </summary>
    private void AddFilterSelect(RenderTreeBuilder builder, int sequence, string id, string label, string allText, string selected, IEnumerable<string> options, Func<string, Task> changed)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-group");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "for", id);
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "select");
        builder.AddAttribute(6, "id", id);
        builder.AddAttribute(7, "class", "form-control");
        builder.AddAttribute(8, "value", BindConverter.FormatValue(selected));
        builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, changed, selected));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(10, "option");
        builder.AddAttribute(11, "value");
        builder.AddContent(12, allText);
        builder.CloseElement();
        // Each option reuses the same sequence numbers, which is how a loop is written in a render
        // tree. The option order follows the sorted list.
        foreach (string option in options)
        {
            builder.OpenElement(13, "option");
            builder.AddAttribute(14, "value", option);
            builder.AddContent(15, option);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders one clickable result row. The row is highlighted when its Id matches the selected
    /// row's Id, and clicking it opens the detail view.
    /// </summary>
    private RenderFragment RenderFeeRow(FeeOrRate feeOrRate) => builder =>
    {
        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, "class", SelectedFeeRate?.Id == feeOrRate.Id ? "table-primary" : "");
        builder.AddAttribute(2, "style", "height: 30px;cursor: pointer;");
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => SelectFeeRate(e, feeOrRate)));
        // Keying each row by its record lets the renderer match rows to records between renders
        // instead of matching them by position.
        builder.SetKey(feeOrRate);
        builder.OpenElement(4, "td");
        builder.AddContent(5, feeOrRate.FeeNameDescription);
        builder.CloseElement();
        builder.OpenElement(6, "td");
        builder.AddAttribute(7, "align", "right");
        builder.AddContent(8, feeOrRate.ParseCurrencyFields(feeOrRate.Fee));
        builder.CloseElement();
        builder.OpenElement(9, "td");
        builder.AddContent(10, feeOrRate.FeeOther);
        builder.CloseElement();
        builder.OpenElement(11, "td");
        builder.AddContent(12, feeOrRate.Unit);
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Adds one header and value row, but only when the raw value is non-blank. The test looks at
    /// the raw value and not the formatted one, so a fee of "0" still gets a row whose cell is
    /// empty.
    /// </summary>
    private static void AddDetailRow(RenderTreeBuilder builder, int sequence, string header, string value, string displayValue, bool isMarkup = false)
    {
        builder.OpenRegion(sequence);
        if (!string.IsNullOrWhiteSpace(value))
        {
            builder.OpenElement(0, "tr");
            builder.OpenElement(1, "th");
            builder.AddContent(2, header);
            builder.CloseElement();
            builder.OpenElement(3, "td");
            if (isMarkup)
            {
                // When isMarkup is set, the value is rendered as raw HTML, so notes show their
                // links rather than the literal tags.
                builder.AddContent(4, new MarkupString(displayValue));
            }
            else
            {
                builder.AddContent(5, displayValue);
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseRegion();
    }
    #endregion
}
