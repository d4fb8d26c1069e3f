/*
 * Shows one KPI card built from a CKAN-style datastore search. On initialization it fetches the
 * date and measure columns, buckets the rows by month or year, and aggregates each bucket. It then
 * judges the latest bucket against a target, a fitted trend or the previous bucket.
 * MeasuresNumericAsync returns a dictionary keyed by period start, and OnInitializedAsync copies
 * the latest period, its value and the verdict into private state that BuildRenderTree alone
 * reads. cardClass doubles as the loaded flag: it stays null until initialization finishes, so the
 * first render shows a Loading card, and afterwards it holds the CSS state class shared by the
 * card's elements.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Blazor.Components
{
    /// <summary>
    /// Parameters arrive as strings and are matched against fixed literals. An unmatched Grouping,
    /// GroupFunction or SuccessOrientation throws InvalidEnumArgumentException during
    /// initialization, and a NumberType other than "Value" or "Percentage" makes the render-time
    /// switch expressions throw.
    /// </summary>
    public class CkanKpi : ComponentBase
    {
        /// <summary>
        /// Supplies the named clients "DatastoreSearch" and "ResourceShow". Requests here carry
        /// only a query string, so each named client needs a base address from its registration.
        /// </summary>
        [Inject]
        private IHttpClientFactory ClientFactory { get; set; }

        /// <summary>
        /// Relative link target, prefixed with "/" for both the header link and the Learn More
        /// link.
        /// </summary>
        [Parameter]
        public string Path { get; set; }

        [Parameter]
        public string DisplayText { get; set; }

        /// <summary>
        /// Sent as the resource_id query value when fetching records.
        /// </summary>
        [Parameter]
        public string ResourceId { get; set; }

        /// <summary>
        /// Column used to read each record's date, to request sorting and to build the period key;
        /// records with a missing or null date are dropped.
        /// </summary>
        [Parameter]
        public string DateFieldName { get; set; }

        [Parameter]
        public string MeasureFieldName { get; set; }

        /// <summary>
        /// Null shows the raw aggregate, 0 abbreviates large values with K or M, and a positive
        /// number rounds to that many decimals.
        /// </summary>
        [Parameter]
        public int? Precision { get; set; }

        [Parameter]
        public string Unit { get; set; }

        /// <summary>
        /// "Value" or "Percentage". Percentage values are fractions formatted with the P specifier,
        /// so 0.25 shows as 25 percent.
        /// </summary>
        [Parameter]
        public string NumberType { get; set; }

        /// <summary>
        /// "Month" or "Year"; chooses the bucket key, the end date of the latest period and the
        /// wording of Period verdicts.
        /// </summary>
        [Parameter]
        public string Grouping { get; set; }

        /// <summary>
        /// Aggregate applied per bucket: "Average", "Count", "Sum", "Max" or "Min".
        /// </summary>
        [Parameter]
        public string GroupFunction { get; set; }

        /// <summary>
        /// "Target", "Trend" or "Period". Any other value leaves OnTrack null, so the card stays
        /// "no-track" with no verdict bar.
        /// </summary>
        [Parameter]
        public string SuccessType { get; set; }

        /// <summary>
        /// "Above", "Below" or "None"; "None" always yields no verdict.
        /// </summary>
        [Parameter]
        public string SuccessOrientation { get; set; }

        /// <summary>
        /// Parsed in OnInitializedAsync; an unparsable or null string leaves TargetDate null, which
        /// disables the Target verdict and the target footer.
        /// </summary>
        [Parameter]
        public string TargetDateString { get; set; }

        [Parameter]
        public decimal? TargetValue { get; set; }

        /// <summary>
        /// Only "Exclude" changes behaviour: it drops null measures before aggregation and null
        /// aggregates after it.
        /// </summary>
        [Parameter]
        public string NullHandling { get; set; }

        /// <summary>
        /// Format provider passed to every percentage ToString call; while it is null, those calls
        /// fall back to the current culture.
        /// </summary>
        private NumberFormatInfo percentageFormat { get; set; }
        /// <summary>
        /// Null until OnInitializedAsync finishes, then "no-track", "on-track" or "off-track", and
        /// appended to the class of each card element.
        /// </summary>
        private string cardClass { get; set; }
        /// <summary>
        /// Null means no verdict; it is set only by the SuccessType branches in OnInitializedAsync.
        /// </summary>
        private bool? OnTrack { get; set; }
        private string onTrackText { get; set; }
        /// <summary>
        /// Aggregate of the latest period; it can be null when nulls are kept and that period's
        /// aggregate is null, in which case no number is rendered.
        /// </summary>
        private decimal? LastNumeric { get; set; }

        private DateTime? TargetDate { get; set; }

        /// <summary>
        /// Start and last day of the latest period, shown as M.d.yy. For a month key the end is the
        /// day before the first of the next month, which is the last day of that month.
        /// </summary>
        private DateTime LastDateStart { get; set; }
        private DateTime LastDateEnd { get; set; }

        /// <summary>
        /// Sequence numbers are fixed per call site so the renderer can diff successive renders;
        /// added calls need fresh unique numbers in source order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The first render happens while OnInitializedAsync is still awaiting the HTTP call,
            // so cardClass is null and a placeholder card is shown instead of reading unset state.
            if (string.IsNullOrEmpty(cardClass))
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "card no-track");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "card-header no-track");
                builder.OpenElement(4, "a");
                builder.AddAttribute(5, "href", "/" + Path);
                builder.AddContent(6, DisplayText);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(7, "\r\n        ");
                builder.AddMarkupContent(8, "<div class=\"card-body no-track\">\r\n            Loading...\r\n        </div>");
                builder.CloseElement();
                return;
            }

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "card " + cardClass);
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "card-header " + cardClass);
            builder.OpenElement(13, "a");
            builder.AddAttribute(14, "href", "/" + Path);
            builder.AddContent(15, DisplayText);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(16, "\r\n        ");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "card-body " + cardClass);
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "card-sub-body");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "card-number " + cardClass);
            // Picks one of three formats from Precision and NumberType; the Value branch with
            // Precision 0 returns text, while the other Value branches pass the decimal itself.
            if (LastNumeric.HasValue)
            {
                if (Precision.HasValue)
                {
                    // Math.Round on a decimal rounds half to even, so 12.345 with Precision 2
                    // shows 12.34; a percentage uses P with that many decimals.
                    if (Precision.Value > 0)
                    {
                        object number = NumberType switch
                        {
                            "Value" => Math.Round(LastNumeric.Value, Precision.Value),
                            "Percentage" => LastNumeric.Value.ToString($"P{Precision.Value}", percentageFormat)
                        };
                        builder.AddContent(23, number);
                    }
                    else
                    {
                        // The two trailing commas in "#,###,,M" divide by a million and the one in
                        // "#,###,K" by a thousand, so 4200000 shows 4M, 4200 shows 4K, and 1000 or
                        // less uses plain ToString.
                        string number = NumberType switch
                        {
                            "Value" => LastNumeric.Value > 1000000 ? LastNumeric.Value.ToString("#,###,,M")
                                : LastNumeric.Value > 1000 ? LastNumeric.Value.ToString("#,###,K")
                                : LastNumeric.Value.ToString(),
                            "Percentage" => LastNumeric.Value.ToString("P0", percentageFormat)
                        };
                        builder.AddContent(24, number);
                    }
                }
                else
                {
                    object number = NumberType switch
                    {
                        "Value" => LastNumeric.Value,
                        "Percentage" => LastNumeric.Value.ToString("P0", percentageFormat)
                    };
                    builder.AddContent(25, number);
                }
            }
            builder.CloseElement();
            // Value cards put the unit beside the number and the dates on their own row;
            // percentage cards put the dates beside the number in a fixed-height box instead.
            if (NumberType == "Value")
            {
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "card-unit " + cardClass);
                builder.AddContent(28, Unit);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "card-dates " + cardClass);
                builder.AddAttribute(31, "style", "height:58px");
                builder.AddContent(32, LastDateStart.ToString("M.d.yy"));
                builder.AddMarkupContent(33, " -\r\n                        ");
                builder.AddContent(34, LastDateEnd.ToString("M.d.yy"));
                builder.CloseElement();
            }
            builder.CloseElement();
            if (NumberType == "Value")
            {
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "card-dates " + cardClass);
                builder.AddContent(37, LastDateStart.ToString("M.d.yy"));
                builder.AddMarkupContent(38, " -\r\n                    ");
                builder.AddContent(39, LastDateEnd.ToString("M.d.yy"));
                builder.CloseElement();
            }
            // The verdict bar and the footer below it appear only when a verdict exists; the text
            // comes from onTrackText and the icon from the verdict.
            if (OnTrack.HasValue)
            {
                if (OnTrack.Value)
                {
                    builder.OpenElement(40, "div");
                    builder.AddAttribute(41, "class", "card-bar on-track");
                    builder.AddContent(42, onTrackText);
                    builder.AddMarkupContent(43, "\r\n                        ");
                    builder.AddMarkupContent(44, "<svg version=\"1.1\" aria-label=\"on track\" id=\"on_x5F_track\" xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\" x=\"0px\" y=\"0px\" viewBox=\"0 0 52 52\" style=\"enable-background:new 0 0 52 52;\" xml:space=\"preserve\"><style type=\"text/css\">\r\n                            .st0 {\r\n                                fill: #FFFFFF;\r\n                            }\r\n\r\n                            .st1 {\r\n                                fill-rule: evenodd;\r\n                                clip-rule: evenodd;\r\n                                fill: #046A38;\r\n                            }\r\n            </style>\r\n                        <circle class=\"st0\" cx=\"26\" cy=\"26\" r=\"25.5\"></circle>\r\n                        <path class=\"st1\" d=\"M21.8,29l14.8-14.6c0.7-0.7,1.8-0.7,2.4,0l1.9,1.9c0.7,0.7,0.7,1.7,0,2.4L23.1,36.4c-0.7,0.7-1.8,0.7-2.4,0\r\n                        L12,27.8c-0.6-0.6-0.6-1.7,0-2.4l1.9-1.9c0.6-0.7,1.7-0.7,2.4,0L21.8,29L21.8,29z\"></path></svg>");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(45, "div");
                    builder.AddAttribute(46, "class", "card-bar off-track");
                    builder.AddContent(47, onTrackText);
                    builder.AddMarkupContent(48, "\r\n                        ");
                    builder.AddMarkupContent(49, "<svg version=\"1.1\" aria-label=\"off track\" id=\"off_x5F_track\" xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\" x=\"0px\" y=\"0px\" viewBox=\"0 0 52 52\" style=\"enable-background:new 0 0 52 52;\" xml:space=\"preserve\"><style type=\"text/css\">\r\n                            .st0 {\r\n                                fill: #FFFFFF;\r\n                            }\r\n\r\n                            .st2 {\r\n                                fill: #B30000;\r\n                            }\r\n            </style>\r\n                        <circle class=\"st0\" cx=\"26\" cy=\"26\" r=\"25.5\"></circle>\r\n                        <path class=\"st2\" d=\"M37.2,32.9L30,25.8l7.2-7.2c1.1-1.1,1.1-2.8,0-3.8L37,14.6c-0.5-0.5-1.2-0.8-1.9-0.8c-0.7,0-1.4,0.3-1.9,0.8\r\n                        L26,21.7l-7.2-7.2c-0.5-0.5-1.2-0.8-1.9-0.8c-0.7,0-1.4,0.3-1.9,0.8l-0.2,0.2c-1.1,1.1-1.1,2.8,0,3.8l7.2,7.2l-7.2,7.2\r\n                        c-1.1,1.1-1.1,2.8,0,3.8L15,37c0.5,0.5,1.2,0.8,1.9,0.8c0.7,0,1.4-0.3,1.9-0.8l7.2-7.2l7.2,7.2c0.5,0.5,1.2,0.8,1.9,0.8\r\n                        c0.7,0,1.4-0.3,1.9-0.8l0.2-0.2C38.2,35.7,38.2,34,37.2,32.9L37.2,32.9z\"></path></svg>");
                    builder.CloseElement();
                }
                // The target footer needs both a parsed target date and a target value, the same
                // condition the Target verdict uses; otherwise only the Learn More link is shown.
                if (TargetDate.HasValue && TargetValue.HasValue)
                {
                    builder.OpenElement(50, "div");
                    builder.AddAttribute(51, "class", "card-bottom");
                    builder.OpenElement(52, "div");
                    builder.AddAttribute(53, "style", "flex-wrap: nowrap");
                    builder.OpenElement(54, "span");
                    builder.AddAttribute(55, "style", "font-weight: bold");
                    // Year grouping shows only the year of the target date, and other groupings
                    // show month and year.
                    builder.AddContent(56, TargetDate.HasValue ? (Grouping == "Year" ? TargetDate.Value.ToString("yyyy") : TargetDate.Value.ToString("MMM yyyy")) : "");
                    builder.CloseElement();
                    builder.AddMarkupContent(57, "\r\n                            ");
                    builder.AddMarkupContent(58, "<span style=\"font-weight: bold\">Target:</span>\r\n                            ");
                    builder.OpenElement(59, "span");
                    // The target uses the same NumberType rules as the main number, but
                    // percentages always get zero decimals.
                    object target = NumberType switch
                    {
                        "Value" => TargetValue.Value,
                        "Percentage" => TargetValue.Value.ToString("P0", percentageFormat)
                    };
                    builder.AddContent(60, target);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(61, "\r\n                        ");
                    builder.OpenElement(62, "a");
                    builder.AddAttribute(63, "class", "learn-more");
                    builder.AddAttribute(64, "style", "float:right");
                    builder.AddAttribute(65, "href", "/" + Path);
                    builder.AddMarkupContent(66, "<p>Learn More</p>");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(67, "a");
                    builder.AddAttribute(68, "class", "learn-more");
                    builder.AddAttribute(69, "style", "float:right");
                    builder.AddAttribute(70, "href", "/" + Path);
                    builder.AddMarkupContent(71, "<p>Learn More</p>");
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Runs once; the await below lets the loading render happen. State is then written in a
        /// fixed order: period bounds first, then the latest value, then the verdict, then the CSS
        /// class derived from it.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // TryParse uses the current culture, so the accepted text form of the target date
            // depends on the server culture.
            TargetDate = DateTime.TryParse(TargetDateString, out var parsedNum) ? parsedNum : null;

            var measures = await MeasuresNumericAsync();

            // Set before the empty check so that a failed or empty fetch still ends the loading
            // state, with a neutral card and no verdict.
            cardClass = "no-track";
            OnTrack = null;
            if (measures == null || measures.Count == 0)
            {
                return;
            }

            // Keys are period starts, so the largest key is the latest period, independent of
            // dictionary order.
            LastDateStart = measures.Max(item => item.Key);
            LastDateEnd = Grouping switch
            {
                "Year" => LastDateStart.AddYears(1).AddDays(-1),
                "Month" => LastDateStart.AddMonths(1).AddDays(-1),
                _ => throw new InvalidEnumArgumentException()
            };

            LastNumeric = measures[LastDateStart];

            Precision = Precision.HasValue ? Convert.ToInt32(Precision.Value) : null;
            switch (SuccessType)
            {
                case "Target":
                    // Without both a target date and a target value no verdict is made. With a
                    // null LastNumeric the lifted comparison is false, giving Off track.
                    if (TargetDate.HasValue && TargetValue.HasValue)
                    {
                        OnTrack = SuccessOrientation switch
                        {
                            "Above" => LastNumeric > TargetValue.Value,
                            "None" => null,
                            "Below" => LastNumeric < TargetValue.Value,
                            _ => throw new InvalidEnumArgumentException()
                        };
                        // bool.ToString yields "True" or "False", so a false verdict falls to the
                        // discard arm.
                        onTrackText = OnTrack?.ToString() switch
                        {
                            null => string.Empty,
                            "True" => "On track",
                            _ => "Off track"
                        };
                    }
                    break;
                case "Trend":
                    // Fits a straight line of value against date ticks over the periods whose
                    // aggregate is non-null. Item2 of the MathNet fit is the slope, so "Above" is
                    // on track when values rise over time.
                    if (measures.Count > 1)
                    {
                        var xs = measures.Where(item => item.Value.HasValue).Select(item => Convert.ToDouble(item.Key.Ticks)).ToArray();
                        var ys = measures.Where(item => item.Value.HasValue).Select(item => Convert.ToDouble(item.Value.Value)).ToArray();
                        var linInterp = MathNet.Numerics.Fit.Line(xs, ys);
                        OnTrack = SuccessOrientation switch
                        {
                            "Above" => (linInterp.Item2 > 0),
                            "None" => null,
                            "Below" => (linInterp.Item2 < 0),
                            _ => throw new InvalidEnumArgumentException()
                        };
                        onTrackText = OnTrack?.ToString() switch
                        {
                            null => string.Empty,
                            "True" => SuccessOrientation switch
                            {
                                "Above" => "Trending up",
                                "None" => null,
                                "Below" => "Trending down",
                                _ => throw new InvalidEnumArgumentException()
                            },
                            _ => SuccessOrientation switch
                            {
                                "Above" => "Not trending up",
                                "None" => null,
                                "Below" => "Not trending down",
                                _ => throw new InvalidEnumArgumentException()
                            }
                        };
                    }
                    break;
                case "Period":
                    // Compares the last two entries in dictionary enumeration order. With a single
                    // entry, Skip receives -1 and returns that entry, so First and Last are the
                    // same value, neither strict comparison holds and the verdict is false.
                    var lastMonth = measures.Skip(measures.Count - 2);

                    OnTrack = SuccessOrientation switch
                    {
                        "Above" => (lastMonth.First().Value < lastMonth.Last().Value),
                        "None" => null,
                        "Below" => (lastMonth.First().Value > lastMonth.Last().Value),
                        _ => throw new InvalidEnumArgumentException()
                    };
                    // The verdict text names the direction and the period length, for example
                    // "Monthly increase" or "No annual decrease".
                    onTrackText = OnTrack?.ToString() switch
                    {
                        null => string.Empty,
                        "True" => SuccessOrientation switch
                        {
                            "Above" => Grouping switch
                            {
                                "Year" => "Annual increase",
                                "Month" => "Monthly increase",
                                _ => throw new InvalidEnumArgumentException()
                            },
                            "None" => null,
                            "Below" => Grouping switch
                            {
                                "Year" => "Annual decrease",
                                "Month" => "Monthly decrease",
                                _ => throw new InvalidEnumArgumentException()
                            },
                            _ => throw new InvalidEnumArgumentException()
                        },
                        _ => SuccessOrientation switch
                        {
                            "Above" => Grouping switch
                            {
                                "Year" => "No annual increase",
                                "Month" => "No monthly increase",
                                _ => throw new InvalidEnumArgumentException()
                            },
                            "None" => null,
                            "Below" => Grouping switch
                            {
                                "Year" => "No annual decrease",
                                "Month" => "No monthly decrease",
                                _ => throw new InvalidEnumArgumentException()
                            },
                            _ => throw new InvalidEnumArgumentException()
                        }
                    };
                    break;
            }

            // Only a definite verdict changes the class from the "no-track" set earlier.
            if (OnTrack != null)
            {
                if (OnTrack == true)
                {
                    cardClass = "on-track";
                }
                else
                {
                    cardClass = "off-track";
                }
            }
        }

        /// <summary>
        /// Fetches a resource description with an id query on the "ResourceShow" client. It reads
        /// the body as JSON and returns its result object, or null on a non-success status.
        /// </summary>
        public async Task<JObject> CkanResource(string resourceId)
        {
            using (var httpClient = ClientFactory.CreateClient("ResourceShow"))
            {
                JObject result = null;
                // Formatting uses a fixed en-US culture so the query text does not depend on the
                // server culture.
                string ckanSearchResourceUri = string.Format(new System.Globalization.CultureInfo("en-US"), "?id={0}", resourceId);
                HttpResponseMessage response = await httpClient.GetAsync(ckanSearchResourceUri);
                if (response.IsSuccessStatusCode)
                {
                    dynamic data = await response.Content.ReadAsAsync<object>();
                    result = data.result.ToObject<JObject>();
                }
                return result;
            }
        }


        /// <summary>
        /// Asks the "DatastoreSearch" client for only the date and measure columns, sorted by the
        /// date column. It returns period start mapped to aggregate, or null when the request fails
        /// or returns no records; an empty dictionary means records came back but every one was
        /// filtered out.
        /// </summary>
        public async Task<IDictionary<DateTime, decimal?>> MeasuresNumericAsync()
        {
            using (var httpClient = ClientFactory.CreateClient("DatastoreSearch"))
            {
                // Each field name is URI-escaped and the two names are joined with a comma,
                // producing a query like ?resource_id=R&fields=date,value&sort=date.
                var ckanSearchUri = string.Format(new System.Globalization.CultureInfo("en-US"),
                    "?resource_id={0}&fields={1}&sort={2}",
                    ResourceId, string.Join(",", new string[] { System.Uri.EscapeDataString(DateFieldName), System.Uri.EscapeDataString(MeasureFieldName) }), System.Uri.EscapeDataString(DateFieldName));
                JArray records = null;
                HttpResponseMessage response = await httpClient.GetAsync(ckanSearchUri);
                if (response.IsSuccessStatusCode)
                {
                    dynamic data = await response.Content.ReadAsAsync<object>();
                    // The records array sits under result.records in the response body; a
                    // non-success status leaves records null.
                    records = data.result.records.ToObject<JArray>();
                }
                // Null or empty records skip the body and fall through to return null.
                if (records?.Count > 0)
                {
                    // Casting a missing or null token to DateTime? gives null, so such records are
                    // dropped; a null measure token becomes a null Numeric.
                    IQueryable<MeasureNumericFields> query = records.Where(item => ((DateTime?)item[DateFieldName]).HasValue)
                                                                    .Select(item => new MeasureNumericFields
                                                                    {
                                                                        DateTime = (DateTime)item[DateFieldName],
                                                                        Numeric = (decimal?)item[MeasureFieldName]
                                                                    })
                                                                    .AsQueryable();

                    // Filtering before grouping means Count counts only rows with a measure, and
                    // averages use only those rows.
                    if (NullHandling == "Exclude")
                    {
                        query = query.Where(item => item.Numeric != null);
                    }

                    // Buckets by the first day of the month or year. For a group with values 2,
                    // null and 4, Average gives 3, Sum 6, Max 4, Min 2, and Count 3, or 2 under
                    // Exclude. A group with only nulls gives null for Average, Max and Min but 0
                    // for Sum.
                    IQueryable<(DateTime date, decimal? value)> data =
                        query.ToList()
                        .GroupBy(item => Grouping switch
                        {
                            "Month" => new DateTime(item.DateTime.Year, item.DateTime.Month, 1),
                            "Year" => new DateTime(item.DateTime.Year, 1, 1),
                            _ => throw new InvalidEnumArgumentException()
                        })
                        .Select(group =>
                        {
                            DateTime key = group.Key;
                            decimal? groupValue = GroupFunction switch
                            {
                                "Average" => group.Average(item => item.Numeric),
                                "Count" => group.Count(),
                                "Sum" => group.Sum(item => item.Numeric),
                                "Max" => group.Max(item => item.Numeric),
                                "Min" => group.Min(item => item.Numeric),
                                _ => throw new InvalidEnumArgumentException()
                            };
                            return (date: key, value: groupValue);
                        }).AsQueryable();
                    // The second filter removes buckets whose aggregate is still null, so
                    // LastNumeric is non-null whenever Exclude is set.
                    if (NullHandling == "Exclude")
                    {
                        data = data.Where(item => item.value != null);
                    }

                    // Group keys are distinct, so ToDictionary cannot hit duplicate keys. Any
                    // unmatched Grouping or GroupFunction exception surfaces here, when the
                    // deferred query runs.
                    return data.ToDictionary(item => item.date, item =>
                    {
                        return item.value;
                    });
                }
            }
            return null;
        }

        /// <summary>
        /// One parsed record: the record's date and its measure, which may be null.
        /// </summary>
        public class MeasureNumericFields
        {
            public DateTime DateTime { get; set; }
            public decimal? Numeric { get; set; }
        }
    }
}
