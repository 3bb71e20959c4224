// Stand-in for the mobile API server: open shifts, their bids, and a scheduler's bidders and approval.
// A shift in seed "openShifts" has a day offset from today, its status and its bids; statuses are the
// ids of the session's classifiers (seed "classifiers").
using System.Text.Json.Nodes;

namespace MobileApi;

public static class OpenShifts
{
    static long Status(Call call, string classifier) => (long)call.State.Data["classifiers"]![classifier]!["id"]!;

    static IEnumerable<JsonObject> Shifts(Call call)
        => call.State.List("openShifts").Select(s => s!.AsObject()).Where(s => (long)s["companyId"]! == (long)call.Employee!["companyId"]!);

    static JsonObject? Shift(Call call) => Shifts(call).FirstOrDefault(s => (long)s["shiftSwapId"]! == call.Long("shiftSwapId"));

    static JsonArray Bids(JsonObject shift) => shift["bids"] as JsonArray ?? (JsonArray)(shift["bids"] = new JsonArray());

    static JsonObject? Bid(JsonObject shift, long oid) => Bids(shift).Select(b => b!.AsObject()).FirstOrDefault(b => (long)b["employeeOid"]! == oid);

    static DateTime Date(JsonObject shift) => DateTime.Today.AddDays((int)shift["dayOffset"]!);

    static string Name(Call call, JsonObject bid)
        => call.State.Employee((long)bid["employeeOid"]!) is { } e ? $"{e["firstName"]} {e["lastName"]}" : (string)bid["name"]!;

    /// <summary>An employee sees each shift with the status of their own bid (else the shift's); a scheduler sees the shift's status.</summary>
    [Endpoint("MobileGetOpenShifts")]
    static object GetOpenShifts(Call call)
    {
        var oid = (long)call.Employee!["oid"]!;
        var scheduler = call.Str("getShiftsToApprove") == "true";
        var history = call.Str("getShiftHistory") == "true";
        return new
        {
            meta = Call.Meta(),
            events = Shifts(call).Where(s => history || Date(s) >= DateTime.Today).Select(s => new
            {
                shiftSwapId = (long)s["shiftSwapId"]!,
                businessDate = Date(s),
                startTimeStr = (string?)s["start"],
                endTimeStr = (string?)s["end"],
                durationStrNoMeal = (string?)s["hours"],
                ccDesc7 = (string?)s["facility"],
                ccDesc3 = (string?)s["unit"],
                ccDesc2 = (string?)s["position"],
                acceptorCount = Bids(s).Count,
                alreadyBid = Bid(s, oid) is not null,
                bidStatusId = !scheduler && Bid(s, oid) is { } bid ? (long)bid["statusId"]! : (long)s["statusId"]!,
            }).ToList(),
        };
    }

    /// <summary>The caller's bid, taken (ACCEPTED) until the scheduler approves one.</summary>
    [Endpoint("MobileBidForShift")]
    static object BidForShift(Call call)
    {
        var oid = (long)call.Employee!["oid"]!;
        if (Shift(call) is not { } shift || Bid(shift, oid) is not null || (long)shift["statusId"]! != Status(call, "PendingOpenShift"))
        {
            return new { meta = Call.Meta(false, "This shift cannot be requested") };
        }
        Bids(shift).Add(new JsonObject { ["employeeOid"] = oid, ["statusId"] = Status(call, "AcceptedOpenShift"), ["percentCost"] = 0.0, ["workedMinutes"] = 0.0 });
        return new { meta = Call.Meta() };
    }

    [Endpoint("MobileCancelBidForShift")]
    static object CancelBidForShift(Call call)
    {
        if (Shift(call) is not { } shift || Bid(shift, (long)call.Employee!["oid"]!) is not { } bid || (long)bid["statusId"]! != Status(call, "AcceptedOpenShift"))
        {
            return new { meta = Call.Meta(false, "There is no request to cancel") };
        }
        Bids(shift).Remove(bid);
        return new { meta = Call.Meta() };
    }

    [Endpoint("MobileGetOpenShiftBidders")]
    static object GetOpenShiftBidders(Call call)
    {
        if (Shift(call) is not { } shift)
        {
            return new { meta = Call.Meta(false, "Shift not found") };
        }
        var bids = Bids(shift).Select(b => b!.AsObject()).ToList();
        return new
        {
            meta = Call.Meta(),
            startDate = Date(shift),
            endDate = Date(shift),
            time = $"{shift["start"]} - {shift["end"]}",
            duration = (string?)shift["hours"],
            unit = (string?)shift["unit"],
            position = (string?)shift["position"],
            bidCount = bids.Count(b => (long)b["statusId"]! != Status(call, "RejectedOpenShift")),
            totalBidders = bids.Count,
            bidShiftStatusId = (long)shift["statusId"]!,
            bidders = bids.Select(b => new
            {
                oid = (long)b["employeeOid"]!,
                name = Name(call, b),
                alreadyBidForShift = true,
                bidStatusId = (long)b["statusId"]!,
                approved = (long)b["statusId"]! == Status(call, "ApprovedOpenShift"),
                rejected = (long)b["statusId"]! == Status(call, "RejectedOpenShift"),
                percentCost = (double?)b["percentCost"] ?? 0,
                workedMinutes = (double?)b["workedMinutes"] ?? 0,
            }).ToList(),
        };
    }

    /// <summary>gridValues names the chosen bidder(s): they are approved, the other bidders rejected, the shift approved. The reply is a bare meta.</summary>
    [Endpoint("MobileApproveOpenShift")]
    static object ApproveOpenShift(Call call)
    {
        var chosen = JsonNode.Parse(call.Str("gridValues") ?? "[]")!.AsArray().Select(g => (long)g!["EmployeeOid"]!).ToHashSet();
        if ((bool?)call.Employee!["isScheduler"] != true || Shift(call) is not { } shift || !Bids(shift).Any(b => chosen.Contains((long)b!["employeeOid"]!)))
        {
            return Call.Meta(false, "No such bid to approve");
        }
        foreach (var bid in Bids(shift).Select(b => b!.AsObject()))
        {
            bid["statusId"] = Status(call, chosen.Contains((long)bid["employeeOid"]!) ? "ApprovedOpenShift" : "RejectedOpenShift");
        }
        shift["statusId"] = Status(call, "ApprovedOpenShift");
        return Call.Meta();
    }
}
