// Stand-in for the mobile API server: leave balances, leave history, cancelling and requesting leave.
// "leaveAccounts" holds each employee's accounts; "leaves" the requests (a Submitted one is also a LEAVE
// task for the approver, see Workflow.cs).
using System.Globalization;
using System.Text.Json.Nodes;

namespace MobileApi;

public static class Leave
{
    static IEnumerable<JsonObject> Accounts(Call call)
        => call.State.List("leaveAccounts").Select(a => a!.AsObject()).Where(a => (long)a["employeeOid"]! == (long)call.Employee!["oid"]!);

    public static IEnumerable<JsonObject> Leaves(ServerState state) => state.List("leaves").Select(l => l!.AsObject());

    public static JsonObject? Account(ServerState state, long accountId)
        => state.List("leaveAccounts").Select(a => a!.AsObject()).FirstOrDefault(a => (long)a["accountId"]! == accountId);

    public static double Hours(JsonObject leave) => leave["days"]!.AsArray().Sum(d => (double)d!["hours"]!);

    /// <summary>The account's available amount less the hours already asked for or granted on it.</summary>
    static double Available(ServerState state, JsonObject account)
        => (double)account["available"]! - Leaves(state)
            .Where(l => (long)l["accountId"]! == (long)account["accountId"]! && (string?)l["status"] is "Submitted" or "Fully Approved")
            .Sum(Hours);

    static string Amount(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>A local date as the GMT instant of its midnight.</summary>
    static DateTime Gmt(JsonNode? date) => DateTime.SpecifyKind(DateTime.Parse((string)date!, CultureInfo.InvariantCulture), DateTimeKind.Local).ToUniversalTime();

    [Endpoint("MobileAccountBalances")]
    static object Balances(Call call)
        => new
        {
            meta = Call.Meta(),
            items = Accounts(call).Select(a => new
            {
                accountId = (long)a["accountId"]!,
                description = (string?)a["description"],
                actualAmount = Amount((double)a["actual"]!),
                availableAmount = Amount(Available(call.State, a)),
                unit = (string?)a["unit"],
            }).ToList(),
        };

    /// <summary>The caller's leave, newest first, paged by start and limit.</summary>
    [Endpoint("MobileGetLeaveHistory")]
    static object History(Call call)
    {
        var items = Leaves(call.State)
            .Where(l => (long)l["employeeOid"]! == (long)call.Employee!["oid"]!)
            .OrderByDescending(l => (long)l["id"]!)
            .Skip((int)call.Long("start"))
            .Take(call.Long("limit") > 0 ? (int)call.Long("limit") : int.MaxValue)
            .Select(l => new
            {
                id = (long)l["id"]!,
                firstName = (string?)call.Employee!["firstName"],
                lastName = (string?)call.Employee!["lastName"],
                status = (string?)l["status"],
                startDateTimeGmt = Gmt(l["startDate"]),
                endDateTimeGmt = Gmt(l["endDate"]),
                duration = Hours(l),
                durationStr = Amount(Hours(l)) + " hours",
                accountDescription = (string?)Account(call.State, (long)l["accountId"]!)?["description"],
                accountId = (long)l["accountId"]!,
                comment = (string?)l["comment"],
            })
            .ToList();
        return new { meta = Call.Meta(), items };
    }

    [Endpoint("MobileCancelLeaveHistory")]
    static object Cancel(Call call)
    {
        var leave = Leaves(call.State).FirstOrDefault(l => (long)l["id"]! == call.Long("leaveId") && (long)l["employeeOid"]! == (long)call.Employee!["oid"]!);
        if (leave is null || (string?)leave["status"] != "Submitted")
        {
            return new { meta = Call.Meta(false, "Only a submitted leave request can be cancelled") };
        }
        leave["status"] = "Cancelled";
        return new { meta = Call.Meta(true, "Leave request cancelled") };
    }

    /// <summary>A new leave request (leaveId 0): the header and the days come as two JSON texts.</summary>
    [Endpoint("MobileMauiSubmitLeave")]
    static object Submit(Call call)
    {
        var config = JsonNode.Parse(call.Str("leaveConfig") ?? "{}")!.AsObject();
        var days = JsonNode.Parse(call.Str("selectedLeaveList") ?? "[]")!.AsArray();
        var account = Accounts(call).FirstOrDefault(a => a["accountId"]!.ToString() == config["accountId"]?.ToString());
        static DateTime Date(JsonNode? text) => DateTime.ParseExact((string)text!, "MM/dd/yyyy", CultureInfo.InvariantCulture);
        var start = Date(config["startDate"]);
        var end = Date(config["endDate"]);
        var leave = new JsonObject
        {
            ["id"] = call.State.NextId(),
            ["employeeOid"] = (long)call.Employee!["oid"]!,
            ["accountId"] = account is null ? 0 : (long)account["accountId"]!,
            ["startDate"] = start.ToString("yyyy-MM-dd"),
            ["endDate"] = end.ToString("yyyy-MM-dd"),
            ["comment"] = (string?)config["comment"],
            ["status"] = "Submitted",
            ["createdDate"] = DateTime.Now.ToString("s"),
            ["days"] = new JsonArray(days.Select(d => (JsonNode)new JsonObject
            {
                ["date"] = DateTime.Parse((string)d!["leaveDate"]!, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd"),
                ["hours"] = (double)d["hours"]!,
            }).ToArray()),
        };
        var error = account is null ? "Unknown leave account"
            : end < start ? "The end date is before the start date"
            : Hours(leave) <= 0 ? "No hours requested"
            : Hours(leave) > Available(call.State, account) ? $"Not enough {account["description"]} hours available"
            : null;
        if (error is not null)
        {
            return new { meta = Call.Meta(false, error) };
        }
        call.State.List("leaves").Add(leave);
        return new { meta = Call.Meta() };
    }
}
