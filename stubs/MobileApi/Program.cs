// Stand-in for the mobile API server the app talks to (Api.Endpoint): a small ASP.NET Core server on
// loopback that keeps its state in memory, seeded from seed.json beside it, and computes every reply
// from that state. Each area's endpoints are in a file of their own (SignIn.cs, ...).
//   dotnet run --project stubs/MobileApi -- --urls http://127.0.0.1:50000
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MobileApi;

public static class Program
{
    public static void Main(string[] args) => Create(args).Run();

    /// <summary>The server with its state loaded from the seed; not started.</summary>
    public static WebApplication Create(string[] args, string? seedPath = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var state = new ServerState(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
        builder.Services.AddSingleton(state);
        var app = builder.Build();

        app.MapPost("/ta/Mobile/{name}", async (string name, HttpRequest request) =>
        {
            if (!Endpoint.Handlers.TryGetValue(name, out var endpoint))
            {
                return Results.NotFound();
            }
            JsonObject body;
            if (request.HasFormContentType)
            {
                var form = await request.ReadFormAsync();
                body = new JsonObject(form.Select(f => KeyValuePair.Create(f.Key, (JsonNode?)JsonValue.Create(f.Value.ToString()))));
                foreach (var file in form.Files)
                {
                    using var stream = new MemoryStream();
                    await file.CopyToAsync(stream);
                    body[file.Name] = Convert.ToBase64String(stream.ToArray());
                }
            }
            else
            {
                body = (await JsonNode.ParseAsync(request.Body))?.AsObject() ?? new JsonObject();
            }
            lock (state)
            {
                var call = new Call(state, body);
                var reply = endpoint.Session && call.Employee is null ? new { meta = Call.Meta(false, "Session expired", authenticated: false) } : endpoint.Handle(call);
                return Results.Text(JsonSerializer.Serialize(reply, ServerState.Json), "application/json");
            }
        });
        return app;
    }
}
