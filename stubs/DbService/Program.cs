// Stand-in for the player's database web service. It takes the page's POST of a form with
// `password` and `query`, runs the query on MariaDB as sent (several statements, user variables),
// and answers {"success":1,"message":"","data":[rows]}: the rows of the last result set that has
// columns. A wrong password or a failing query answers success 0 with the reason in message.
// Settings: DB_SERVICE_URL, DB_SERVICE_PASSWORD, DB_SERVICE_CONNECTION.
using MySqlConnector;

string url = Environment.GetEnvironmentVariable("DB_SERVICE_URL") ?? "http://localhost:5080";
string password = Environment.GetEnvironmentVariable("DB_SERVICE_PASSWORD") ?? "YOUR_API_PASSWORD";
string connection = Environment.GetEnvironmentVariable("DB_SERVICE_CONNECTION")
    ?? "Server=localhost;User ID=player;Password=player;Database=player";

var app = WebApplication.Create();
app.MapPost("/", async (HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    var rows = new List<Dictionary<string, object>>();
    if (form["password"] != password)
    {
        return Results.Json(new { success = 0, message = "Wrong password.", data = rows });
    }
    try
    {
        await using var db = new MySqlConnection(connection + ";AllowUserVariables=true");
        await db.OpenAsync();
        await using var command = new MySqlCommand(form["query"], db);
        await using MySqlDataReader reader = await command.ExecuteReaderAsync();
        do
        {
            if (reader.FieldCount > 0)
            {
                rows = new List<Dictionary<string, object>>();
                while (await reader.ReadAsync())
                {
                    var row = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    }
                    rows.Add(row);
                }
            }
        }
        while (await reader.NextResultAsync());
        return Results.Json(new { success = 1, message = "", data = rows });
    }
    catch (MySqlException ex)
    {
        return Results.Json(new { success = 0, message = ex.Message, data = new List<object>() });
    }
});
app.Run(url);
