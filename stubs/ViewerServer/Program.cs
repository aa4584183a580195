// Stand-in for the viewer's server: the product's own back end and sign-in service, which
// cannot be had. It serves the login, the app version check, the circuits, the matrices and the
// live telemetry stream under /viewer/, all from the JSON files in data/ (copied to the output
// folder). The telemetry stream only replays the file given with --telemetry FILE, message by
// message at the freq of the matrix's config; it makes up no data.
//
//   dotnet run -- --urls http://127.0.0.1:5080 --telemetry data/demo.nsll

using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

string dataDir = Path.Combine(AppContext.BaseDirectory, "data");
string ReadData(string name) => File.ReadAllText(Path.Combine(dataDir, name));

// --telemetry FILE (read from the command line configuration); a relative path resolves
// against the current directory.
string telemetryFile = builder.Configuration["telemetry"];
if (!string.IsNullOrEmpty(telemetryFile))
    telemetryFile = Path.GetFullPath(telemetryFile);

app.MapPost("/viewer/login", (LoginRequest body) =>
{
    string username = body?.username;
    string password = body?.password;
    foreach (JsonNode user in JsonNode.Parse(ReadData("users.json")).AsArray())
    {
        if (username != null && password != null &&
            user["username"]?.GetValue<string>() == username && user["password"]?.GetValue<string>() == password)
        {
            var result = new JsonObject();
            foreach (string key in new[] { "id", "system", "speed", "name", "active", "hw_key", "matrixname", "logo" })
                result[key] = user[key]?.DeepClone();
            return Results.Content(result.ToJsonString(), "application/json");
        }
    }
    return Results.StatusCode(401);
});

app.MapPost("/viewer/appversion", (VersionRequest body) =>
{
    string version = body?.version;
    string[] versions = JsonSerializer.Deserialize<string[]>(ReadData("versions.json"));
    var result = new JsonObject { ["version"] = version, ["active"] = version != null && versions.Contains(version) };
    return Results.Content(result.ToJsonString(), "application/json");
});

app.MapGet("/viewer/circuits", () => Results.Content(ReadData("circuits.json"), "application/json"));

app.MapGet("/viewer/matrices", () => Results.Content(ReadData("matrices.json"), "application/json"));

app.MapGet("/viewer/telemetry/{system:int}", async (int system, HttpContext context) =>
{
    JsonNode matrix = JsonNode.Parse(ReadData("matrices.json")).AsArray()
        .FirstOrDefault(m => m?["id"]?.GetValue<int>() == system);
    if (matrix == null || telemetryFile == null || !File.Exists(telemetryFile))
        return Results.NotFound();

    int messageSize = 4 * matrix["channels"].AsArray().Count;
    double freq = matrix["config"]["freq"].GetValue<double>();
    CancellationToken aborted = context.RequestAborted;

    context.Response.ContentType = "application/octet-stream";
    await using var file = File.OpenRead(telemetryFile);
    byte[] message = new byte[messageSize];
    var clock = Stopwatch.StartNew();
    long sent = 0;
    try
    {
        while (!aborted.IsCancellationRequested && file.ReadAtLeast(message, messageSize, false) == messageSize)
        {
            await context.Response.Body.WriteAsync(message, aborted);
            await context.Response.Body.FlushAsync(aborted);
            sent++;
            // Message n is due at n / freq seconds from the start, so delays do not add up.
            TimeSpan wait = TimeSpan.FromSeconds(sent / freq) - clock.Elapsed;
            if (wait > TimeSpan.Zero)
                await Task.Delay(wait, aborted);
        }
    }
    catch (OperationCanceledException) { }
    return Results.Empty;
});

app.Run();

record LoginRequest(string username, string password);
record VersionRequest(string version);
