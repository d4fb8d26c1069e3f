// Part of the host stand-in: stands in for the ArcGIS feature service of urban runoff mitigation locations,
// answering queries over a small made-up data file, with the where clause evaluated by SQLite.
using System.Text.Json.Nodes;

static class ArcGis
{
    /// <summary>
    /// Maps the query of the feature service's layer 0 under /arcgis/, accepting only <paramref name="token"/>.
    /// </summary>
    public static void Map(WebApplication app, string token)
    {
        string file = Path.Combine(app.Environment.ContentRootPath, "Data", "PrivatelyOwnedUrbanRunoffMitigationBMPs.json");

        app.MapGet("/arcgis/{organization}/arcgis/rest/services/PrivatelyOwnedUrbanRunoffMitigationBMPs/FeatureServer/0/query", (HttpRequest request) =>
        {
            if (request.Query["token"] != token)
            {
                return Results.Json(new JsonObject { ["error"] = new JsonObject { ["code"] = 498, ["message"] = "Invalid token.", ["details"] = new JsonArray() } });
            }

            string fields = Records.Fields(request.Query["outFields"].ToString());
            using var connection = Records.Open("OBJECTID", [("features", file)]);
            using var command = connection.CreateCommand();
            command.CommandText = $"SELECT {fields} FROM features WHERE {request.Query["where"]}";

            return Results.Json(new JsonObject
            {
                ["objectIdFieldName"] = "OBJECTID",
                ["uniqueIdField"] = new JsonObject { ["name"] = "OBJECTID", ["isSystemMaintained"] = true },
                ["features"] = new JsonArray(Records.Read(command).Select(attributes => new JsonObject { ["attributes"] = attributes }).ToArray())
            });
        });
    }
}
