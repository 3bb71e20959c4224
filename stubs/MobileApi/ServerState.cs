// Stand-in for the mobile API server: its state (seeded from seed.json), a call's context, and the table
// of endpoints gathered from the [Endpoint] methods of each area's file.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MobileApi;

public sealed class ServerState
{
    public static readonly JsonSerializerOptions Json = new() { WriteIndented = false };

    private readonly string seedPath;

    public ServerState(string seedPath)
    {
        this.seedPath = seedPath;
        Reset();
    }

    public JsonObject Data { get; private set; } = new();

    /// <summary>Session token → employee oid.</summary>
    public Dictionary<string, long> Sessions { get; } = new();

    /// <summary>"companyId/userId" → the one-time code last sent to that employee.</summary>
    public Dictionary<string, string> SentCodes { get; } = new();

    /// <summary>Back to the seed: no sessions, no codes, every change undone.</summary>
    public void Reset()
    {
        Data = JsonNode.Parse(File.ReadAllText(seedPath))!.AsObject();
        Sessions.Clear();
        SentCodes.Clear();
    }

    public JsonArray List(string name) => Data[name] as JsonArray ?? (JsonArray)(Data[name] = new JsonArray());

    public IEnumerable<JsonObject> Employees => List("employees").Select(e => e!.AsObject());

    public JsonObject? Employee(long oid) => Employees.FirstOrDefault(e => (long)e["oid"]! == oid);

    public JsonObject Company(long id) => List("companies").Select(c => c!.AsObject()).First(c => (long)c["id"]! == id);

    /// <summary>The pay period holding <paramref name="day"/>: periods of periodDays days from periodAnchor.</summary>
    public (DateTime start, DateTime end, int days) Period(JsonObject company, DateTime day)
    {
        var anchor = DateTime.Parse((string)company["periodAnchor"]!);
        var days = (int)company["periodDays"]!;
        var start = anchor.AddDays(Math.Floor((day.Date - anchor).TotalDays / days) * days);
        return (start, start.AddDays(days - 1), days);
    }

    public long NextId() => Data["nextId"] is JsonNode n ? (long)(Data["nextId"] = (long)n + 1)! : (long)(Data["nextId"] = 10_000L)!;
}

/// <summary>One request: the posted body and, when its session token is live, the caller.</summary>
public sealed class Call
{
    public Call(ServerState state, JsonObject body)
    {
        State = state;
        Body = body;
        var token = Str("sessionToken");
        Employee = token is not null && state.Sessions.TryGetValue(token, out var oid) ? state.Employee(oid) : null;
    }

    public ServerState State { get; }

    public JsonObject Body { get; }

    public JsonObject? Employee { get; }

    public string? Str(string name) => Body[name] is JsonValue v ? v.ToString() : null;

    public long Long(string name) => long.TryParse(Str(name), out var n) ? n : 0;

    public static object Meta(bool success = true, string? message = null, bool authenticated = true)
        => new { success, failure = !success, message, authenticated, hasException = false, totalNumber = 0 };
}

/// <summary>Marks a handler of the path ExternalService{Name}; Session says it needs a live session token.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class EndpointAttribute(string name) : Attribute
{
    public string Name { get; } = name;

    public bool Session { get; init; } = true;
}

public sealed record Endpoint(bool Session, Func<Call, object> Handle)
{
    public static readonly Dictionary<string, Endpoint> Handlers = typeof(Endpoint).Assembly.GetTypes()
        .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
        .Select(m => (method: m, attribute: m.GetCustomAttribute<EndpointAttribute>()))
        .Where(x => x.attribute is not null)
        .ToDictionary(x => "ExternalService" + x.attribute!.Name, x => new Endpoint(x.attribute!.Session, x.method.CreateDelegate<Func<Call, object>>()));
}
