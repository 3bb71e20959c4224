// Stand-in for the mobile API server: schedule, punches, costing and the timecard. Seeded shifts and punches name
// their day as an offset from the start of today's pay period ("day") and a clock time; punches the app sends are
// stored with their local date and time ("dateTime"). Punch pairs and timecard totals are computed from them.
using System.Globalization;
using System.Text.Json.Nodes;

namespace MobileApi;

public static class Punch
{
    static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    static long Oid(Call call) => (long)call.Employee!["oid"]!;

    static DateTime PeriodStart(Call call)
        => call.State.Period(call.State.Company((long)call.Employee!["companyId"]!), DateTime.Today).start;

    static DateTime Day(Call call, JsonObject entry) => PeriodStart(call).AddDays((int)entry["day"]!);

    static DateTime Date(Call call, string name) => DateTime.Parse(call.Str(name)!, Invariant).Date;

    static string Clock(DateTime time) => time.ToString("hh:mm tt", Invariant);

    static string Hours(double minutes) => (minutes / 60).ToString("0.00", Invariant);

    record Shift(long Id, DateTime Date, DateTime Start, DateTime End, JsonObject Entry);

    static IEnumerable<Shift> Shifts(Call call) => call.State.List("shifts").Select(s => s!.AsObject())
        .Where(s => (long)s["employeeOid"]! == Oid(call))
        .Select(s =>
        {
            var date = Day(call, s);
            var start = date + TimeSpan.Parse((string)s["start"]!, Invariant);
            var end = date + TimeSpan.Parse((string)s["end"]!, Invariant);
            return new Shift((long?)s["id"] ?? 0, date, start, end <= start ? end.AddDays(1) : end, s);
        });

    /// <summary>The caller's punches as (local time, IN/OUT), in time order.</summary>
    static List<(DateTime time, string type)> Punches(Call call) => call.State.List("punches").Select(p => p!.AsObject())
        .Where(p => (long)p["employeeOid"]! == Oid(call))
        .Select(p => (p["dateTime"] is JsonNode t ? (DateTime)t : Day(call, p) + TimeSpan.Parse((string)p["time"]!, Invariant), (string)p["punchTypeInOut"]!))
        .OrderBy(p => p.Item1).ToList();

    /// <summary>A day's pair: its first IN, its last OUT, and the minutes between them when both are there.</summary>
    static (DateTime? @in, DateTime? @out, double minutes) Pair(List<(DateTime time, string type)> punches, DateTime day)
    {
        var of = punches.Where(p => p.time.Date == day).ToList();
        DateTime? @in = of.Where(p => p.type == "IN").Select(p => (DateTime?)p.time).FirstOrDefault();
        DateTime? @out = of.Where(p => p.type == "OUT").Select(p => (DateTime?)p.time).LastOrDefault();
        return (@in, @out, @in is { } i && @out is { } o && o > i ? (o - i).TotalMinutes : 0);
    }

    [Endpoint("MobileGetScheduleEventsForDateRange")]
    static object GetScheduleEvents(Call call)
    {
        var start = Date(call, "startDate");
        var end = start.AddDays(call.Long("numDays"));
        return new
        {
            meta = Call.Meta(),
            events = Shifts(call).Where(s => s.Date >= start && s.Date < end).OrderBy(s => s.Start).Select(s => new
            {
                scheduleEventId = s.Id,
                offDay = "N",
                businessDate = s.Date,
                startDateTimeLocale = s.Start,
                endDateTimeLocale = s.End,
                startDateTimeUtc = s.Start.ToUniversalTime(),
                endDateTimeUtc = s.End.ToUniversalTime(),
                startTimeStr = Clock(s.Start),
                endTimeStr = Clock(s.End),
                durationMin = (s.End - s.Start).TotalMinutes,
                durationStr = Hours((s.End - s.Start).TotalMinutes),
                ccDesc7 = (string?)s.Entry["facility"],
                ccDesc3 = (string?)s.Entry["unit"],
                ccDesc2 = (string?)s.Entry["position"],
                lat = (double?)s.Entry["lat"] ?? 0,
                lon = (double?)s.Entry["lon"] ?? 0,
            }).ToList(),
        };
    }

    /// <summary>One event per calendar day: the day's pair, its shifts and its hours (the adjusted duration in hours, as the app totals it).</summary>
    [Endpoint("MobileGetPunchPairsForDateRange")]
    static object GetPunchPairs(Call call)
    {
        var start = Date(call, "startDate");
        var punches = Punches(call);
        var shifts = Shifts(call).ToList();
        return new
        {
            meta = Call.Meta(),
            events = Enumerable.Range(0, (int)call.Long("numDays")).Select(i => start.AddDays(i)).Select(day =>
            {
                var (@in, @out, minutes) = Pair(punches, day);
                return new
                {
                    employeeOid = Oid(call),
                    calendarDate = day,
                    calendarDateStr = day.ToString("d", Invariant),
                    startTimeStr = @in is { } i ? Clock(i) : "",
                    endTimeStr = @out is { } o ? Clock(o) : "",
                    duration = (int)minutes,
                    durationMinutesAdjustedStr = Hours(minutes),
                    totalDollarStr = "$0.00",
                    schedules = shifts.Where(s => s.Date == day).Select(s => new
                    {
                        id = s.Id,
                        businessDate = s.Date,
                        offDay = "N",
                        schedule = $"{Clock(s.Start)} - {Clock(s.End)}",
                        totalMinutes = (s.End - s.Start).TotalMinutes,
                        shiftDurationStr = Hours((s.End - s.Start).TotalMinutes),
                        ccDesc7 = (string?)s.Entry["facility"],
                    }).ToList(),
                    timeRecords = minutes > 0
                        ? new[] { new { description = "Regular", hourString = Hours(minutes), minutes } }.ToList()
                        : new(),
                };
            }).ToList(),
        };
    }

    /// <summary>The period's worked minutes from the same pairs, as one slice per pay type.</summary>
    [Endpoint("MobileGetCurrentTimecardData")]
    static object GetCurrentTimecard(Call call)
    {
        var start = Date(call, "startDate");
        var end = Date(call, "endDate");
        var punches = Punches(call);
        var worked = Enumerable.Range(0, (end - start).Days + 1).Sum(i => Pair(punches, start.AddDays(i)).minutes);
        return new
        {
            meta = Call.Meta(),
            timecard = new
            {
                startDate = start,
                endDate = end,
                workedMinutes = (int)worked,
                paidOvertimeMinutes = 0,
                takenLeaveMinutes = 0,
                flsaOvertimeMinutes = 0,
                sliceSummaries = worked > 0 ? new[] { new { description = "Regular", minutes = (decimal)worked, paramStr2 = "Y" } } : [],
            },
        };
    }

    /// <summary>The company's costing levels for an employee who allocates costs (COST_ALLOCATION); none otherwise.</summary>
    [Endpoint("MobileMauiGetCostingLevelDetails")]
    static object GetCostingLevels(Call call)
    {
        var allocates = ((string?)call.Employee!["punchTypeConfig"] ?? "").Split(',').Contains("COST_ALLOCATION");
        return new
        {
            meta = Call.Meta(),
            levels = allocates
                ? call.State.List("costingLevels").Select(l => l!.AsObject()).Where(l => (long)l["companyId"]! == (long)call.Employee!["companyId"]!)
                    .OrderBy(l => (int)l["level"]!).Select(l => l.DeepClone()).ToList()
                : null,
        };
    }

    /// <summary>Stores the punch at its local time, with the allocations when given; replies with its time.</summary>
    static object Store(Call call, DateTime utc, JsonArray? costAllocations)
    {
        var type = call.Str("punchTypeInOut");
        if (type is not ("IN" or "OUT"))
        {
            return new { meta = Call.Meta(false, $"Unknown punch type {type}") };
        }
        call.State.List("punches").Add(new JsonObject
        {
            ["id"] = call.State.NextId(),
            ["employeeOid"] = Oid(call),
            ["dateTime"] = utc.ToLocalTime(),
            ["punchTypeInOut"] = type,
            ["lat"] = call.Body["lat"]?.DeepClone(),
            ["lon"] = call.Body["lon"]?.DeepClone(),
            ["costAllocations"] = costAllocations,
        });
        return new
        {
            meta = Call.Meta(),
            punchTimeUtc = utc,
            punchTimeLocal = utc.ToLocalTime(),
            utcOffsetHours = (long)TimeZoneInfo.Local.GetUtcOffset(utc).TotalHours,
        };
    }

    [Endpoint("MobilePunchWithTasksByUtcMillis")]
    static object PunchByUtcMillis(Call call)
        => Store(call, DateTimeOffset.FromUnixTimeMilliseconds(call.Long("punchDateTimeUtcMillis")).UtcDateTime, null);

    [Endpoint("MobileMauiPunchByDateWithTasksAndCostAllocation")]
    static object PunchWithCostAllocation(Call call)
        => Store(call, DateTime.Parse(call.Str("punchDateTimeUtc")!, Invariant, DateTimeStyles.RoundtripKind).ToUniversalTime(),
            call.Body["costAllocations"]?.DeepClone() as JsonArray);
}
