// Part of the host stand-in: loads its made-up data files into SQLite and reads query results back as JSON records.
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;

static class Records
{
    /// <summary>
    /// Opens an in-memory database with one table per data file (a JSON array of records), each row numbered in <paramref name="idColumn"/>.
    /// </summary>
    public static SqliteConnection Open(string idColumn, IEnumerable<(string Table, string File)> tables)
    {
        var connection = new SqliteConnection("Data Source=:memory:");
        connection.Open();
        foreach (var (table, file) in tables)
        {
            var records = JsonNode.Parse(File.ReadAllText(file))!.AsArray();
            var columns = records.SelectMany(record => record!.AsObject().Select(field => field.Key)).Distinct().ToList();
            using var create = connection.CreateCommand();
            create.CommandText = $"CREATE TABLE {Quote(table)} ({Quote(idColumn)} INTEGER PRIMARY KEY, {string.Join(", ", columns.Select(Quote))})";
            create.ExecuteNonQuery();
            foreach (var record in records)
            {
                using var insert = connection.CreateCommand();
                insert.CommandText = $"INSERT INTO {Quote(table)} ({string.Join(", ", columns.Select(Quote))}) VALUES ({string.Join(", ", columns.Select((_, i) => "$" + i))})";
                for (int i = 0; i < columns.Count; i++)
                {
                    insert.Parameters.AddWithValue("$" + i, Value(record![columns[i]]));
                }
                insert.ExecuteNonQuery();
            }
        }
        return connection;
    }

    /// <summary>
    /// The SQLite value of a JSON value: whole numbers as integers, other numbers as reals, the rest as text.
    /// </summary>
    public static object Value(JsonNode? node) => node?.GetValueKind() switch
    {
        null => DBNull.Value,
        JsonValueKind.Number when node.AsValue().TryGetValue(out long whole) => whole,
        JsonValueKind.Number => node.GetValue<double>(),
        JsonValueKind.String => node.GetValue<string>(),
        _ => node.ToJsonString()
    };

    /// <summary>
    /// Runs the command and reads each row as a JSON object.
    /// </summary>
    public static List<JsonNode> Read(SqliteCommand command)
    {
        var records = new List<JsonNode>();
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            var record = new JsonObject();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                record[reader.GetName(i)] = reader.GetValue(i) switch
                {
                    long whole => JsonValue.Create(whole),
                    double real => JsonValue.Create(real),
                    string text => JsonValue.Create(text),
                    _ => null
                };
            }
            records.Add(record);
        }
        return records;
    }

    /// <summary>
    /// The columns of a SELECT for a comma list of fields: all of them where it is empty or "*".
    /// </summary>
    public static string Fields(string list) => list is "" or "*" ? "*" : string.Join(", ", list.Split(',').Select(Quote));

    /// <summary>
    /// Quotes a name for SQL.
    /// </summary>
    public static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
}
