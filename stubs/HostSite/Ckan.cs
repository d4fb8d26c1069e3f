// Part of the host stand-in: stands in for the city's CKAN data portal, answering its API under /api/3/action/
// over small made-up data files: Data/ckan/packages.json and one file of records per resource in Data/ckan/datastore/.
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;

static class Ckan
{
    /// <summary>
    /// Maps datastore_search, datastore_search_sql, package_search and resource_show.
    /// </summary>
    public static void Map(WebApplication app)
    {
        string folder = Path.Combine(app.Environment.ContentRootPath, "Data", "ckan");
        string datastore = Path.Combine(folder, "datastore");
        JsonArray Packages() => JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "packages.json")))!.AsArray();

        app.MapGet("/api/3/action/datastore_search", (HttpRequest request) =>
        {
            var query = request.Query;
            string id = query["resource_id"].ToString();
            string file = Path.Combine(datastore, id + ".json");
            if (!File.Exists(file))
            {
                return NotFound();
            }

            using var connection = Records.Open("_id", [(id, file)]);
            using var command = connection.CreateCommand();
            var conditions = new List<string>();
            if (!string.IsNullOrEmpty(query["filters"]))
            {
                foreach (var (field, value) in JsonNode.Parse(query["filters"]!)!.AsObject())
                {
                    var values = value is JsonArray array ? array.ToList() : [value];
                    conditions.Add($"{Records.Quote(field)} IN ({string.Join(", ", values.Select(item => Parameter(command, Records.Value(item))))})");
                }
            }
            if (!string.IsNullOrEmpty(query["q"]))
            {
                var columns = Columns(connection, id);
                // Each word of q must appear as a substring of some column, matched with SQLite
                // LIKE, whereas CKAN runs a PostgreSQL full-text search.
                foreach (string word in query["q"].ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    string pattern = Parameter(command, "%" + word + "%");
                    conditions.Add("(" + string.Join(" OR ", columns.Select(column => $"{Records.Quote(column)} LIKE {pattern}")) + ")");
                }
            }

            string fields = Records.Fields(query["fields"].ToString());
            string select = $"SELECT {(query["distinct"] == "true" ? "DISTINCT " : "")}{fields} FROM {Records.Quote(id)}"
                + (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : "");
            string sort = query["sort"].ToString();
            bool descending = sort.EndsWith(" desc", StringComparison.OrdinalIgnoreCase);
            // The whole sort value is quoted as one column name, so a comma-separated list of
            // fields, which CKAN accepts, is looked up here as a single column.
            string order = sort == "" ? "" : $" ORDER BY {Records.Quote(descending ? sort[..^5] : sort)}{(descending ? " DESC" : "")}";
            int limit = int.TryParse(query["limit"], out int given) ? given : 100;

            command.CommandText = $"{select}{order} LIMIT {limit}";
            var records = Records.Read(command);
            command.CommandText = $"SELECT COUNT(*) FROM ({select})";
            long total = (long)command.ExecuteScalar()!;
            return Success(new JsonObject { ["records"] = new JsonArray(records.ToArray()), ["total"] = total });
        });

        app.MapGet("/api/3/action/datastore_search_sql", (string sql) =>
        {
            using var connection = Records.Open("_id", Directory.GetFiles(datastore, "*.json").Select(file => (Path.GetFileNameWithoutExtension(file), file)));
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            return Success(new JsonObject { ["records"] = new JsonArray(Records.Read(command).ToArray()) });
        });

        app.MapGet("/api/3/action/package_search", (string? fq) =>
        {
            // Only an fq of exactly id: plus a package id filters here; CKAN hands fq to Solr as a
            // filter query, while in this stub any other fq matches no package.
            var results = Packages().Where(package => fq == null || fq == "id:" + package!["id"]).Select(package => package!.DeepClone()).ToArray();
            return Success(new JsonObject { ["count"] = results.Length, ["results"] = new JsonArray(results) });
        });

        app.MapGet("/api/3/action/resource_show", (string id) =>
        {
            var resource = Packages().SelectMany(package => package!["resources"]!.AsArray()).FirstOrDefault(resource => (string?)resource!["id"] == id);
            return resource == null ? NotFound() : Success(resource.DeepClone());
        });
    }

    private static IResult Success(JsonNode result) => Results.Json(new JsonObject { ["success"] = true, ["result"] = result });

    private static IResult NotFound() => Results.NotFound(new JsonObject { ["success"] = false, ["error"] = new JsonObject { ["message"] = "Not found: Resource was not found." } });

    private static string Parameter(SqliteCommand command, object value)
    {
        string name = "$" + command.Parameters.Count;
        command.Parameters.AddWithValue(name, value);
        return name;
    }

    private static List<string> Columns(SqliteConnection connection, string table)
    {
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT name FROM pragma_table_info($table) WHERE name <> '_id'";
        command.Parameters.AddWithValue("$table", table);
        return Records.Read(command).Select(row => row["name"]!.GetValue<string>()).ToList();
    }
}
