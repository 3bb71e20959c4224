// Stand-in for the mobile API server: sign-in, session and app alerts.
using System.Text.Json.Nodes;

namespace MobileApi;

public static class SignIn
{
    /// <summary>Company by name (as typed) or by id (as a saved session replays it); the employee by badge or alternate credential and PIN.</summary>
    [Endpoint("MobileAuthenticateFromMobileApp", Session = false)]
    static object Authenticate(Call call)
    {
        var company = call.Str("companyId")?.Trim() ?? "";
        var username = call.Str("username");
        var employee = call.State.Employees.FirstOrDefault(e =>
            CompanyMatches(call.State.Company((long)e["companyId"]!), company)
            && ((string?)e["badgeNumber"] == username || (string?)e["alternateCredential"] == username)
            && (string?)e["pin"] == call.Str("pin"));
        return employee is null
            ? new { meta = Call.Meta(), authenticationStatus = "INVALID_CREDENTIALS" }
            : SessionReply(call.State, employee);
    }

    static bool CompanyMatches(JsonObject company, string typed)
        => string.Equals((string?)company["name"], typed, StringComparison.OrdinalIgnoreCase) || company["id"]!.ToString() == typed;

    /// <summary>A new session for the employee, and what the app keeps of it.</summary>
    public static object SessionReply(ServerState state, JsonObject employee)
    {
        var token = Guid.NewGuid().ToString("N");
        state.Sessions[token] = (long)employee["oid"]!;
        var company = state.Company((long)employee["companyId"]!);
        var (start, end, days) = state.Period(company, DateTime.Today);
        return new
        {
            meta = Call.Meta(),
            authenticationStatus = "AUTHENTICATED",
            sessionToken = token,
            companyId = (long)company["id"]!,
            name = $"{employee["firstName"]} {employee["lastName"]}",
            employeeOid = (long)employee["oid"]!,
            userId = employee["userId"]?.ToString(),
            badgeNumber = employee["badgeNumber"]?.ToString(),
            useBadgeNumber = (bool?)employee["useBadgeNumber"] ?? false,
            alternateCredential = employee["alternateCredential"]?.ToString(),
            pinNumber = employee["pin"]?.ToString(),
            isTerminated = (bool?)employee["isTerminated"] ?? false,
            hasNotificationPreferenceSetToMobile = (string?)employee["notificationPreference"] == "mobile",
            punchTypeConfig = employee["punchTypeConfig"]?.ToString(),
            currentPeriodStartDate = start,
            currentPeriodEndDate = end,
            currentPeriodDuration = days,
            isSCHEDULER = (bool?)employee["isScheduler"] ?? false,
            isSUPERUSER = (bool?)employee["isScheduler"] ?? false,
            isAPPROVER = (bool?)employee["isApprover"] ?? false,
            isEMPLOYEE = true,
            classifiers = state.Data["classifiers"]?.DeepClone(),
        };
    }

    [Endpoint("MobileExtendSession", Session = false)]
    static object ExtendSession(Call call)
    {
        var live = call.Employee is not null;
        return new { success = live, authenticated = live, hasException = false, message = live ? null : "Session expired", totalNumber = 0 };
    }

    [Endpoint("MobileLogOut", Session = false)]
    static object LogOut(Call call)
    {
        call.State.Sessions.Remove(call.Str("sessionToken") ?? "");
        return new { meta = Call.Meta() };
    }

    /// <summary>The employees with that birth date and SSN ending who have a cell phone to send a code to.</summary>
    [Endpoint("MobileRequestAltLoginOptions", Session = false)]
    static object RequestOptions(Call call)
    {
        var birthDate = DateTime.TryParse(call.Str("dateOfBirth"), out var d) ? d.Date : DateTime.MinValue;
        var options = call.State.Employees
            .Where(e => DateTime.Parse((string)e["dateOfBirth"]!) == birthDate && (string?)e["ssnLast4"] == call.Str("socialSecurityNumber")
                && !string.IsNullOrEmpty((string?)e["cellPhone"]))
            .Select(e => new
            {
                userId = (string?)e["userId"],
                companyId = (long)e["companyId"]!,
                companyName = (string?)call.State.Company((long)e["companyId"]!)["name"],
                facilityId = (long?)e["facilityId"] ?? 0,
                facilityName = (string?)e["facilityName"],
                phone = "***-***-" + ((string)e["cellPhone"]!)[^4..],
            })
            .ToList();
        return new { meta = Call.Meta(), options };
    }

    static JsonObject? ByUserId(Call call)
        => call.State.Employees.FirstOrDefault(e => (long)e["companyId"]! == call.Long("companyId") && (string?)e["userId"] == call.Str("userId"));

    /// <summary>Makes a six-digit code and "sends" it to the employee's cell phone (printed).</summary>
    [Endpoint("MobileSendAltLoginCode", Session = false)]
    static object SendCode(Call call)
    {
        var employee = ByUserId(call);
        if (employee is null)
        {
            return new { meta = Call.Meta(false, "Employee not found") };
        }
        var code = Random.Shared.Next(0, 1_000_000).ToString("D6");
        call.State.SentCodes[$"{call.Long("companyId")}/{call.Str("userId")}"] = code;
        Console.WriteLine($"SMS to {employee["cellPhone"]}: your login code is {code}");
        return new { meta = Call.Meta() };
    }

    [Endpoint("MobileSubmitAltLoginCode", Session = false)]
    static object SubmitCode(Call call)
    {
        var key = $"{call.Long("companyId")}/{call.Str("userId")}";
        var employee = ByUserId(call);
        if (employee is null || !call.State.SentCodes.TryGetValue(key, out var code) || code != call.Str("loginToken"))
        {
            return new { meta = Call.Meta(false, "The code is not correct") };
        }
        call.State.SentCodes.Remove(key);
        return SessionReply(call.State, employee);
    }

    /// <summary>The alerts for the caller's platform (all platforms when an alert names none).</summary>
    [Endpoint("MobileMauiGetMobileAppAlerts")]
    static object GetAlerts(Call call)
        => new
        {
            meta = Call.Meta(),
            alerts = call.State.List("alerts").Select(a => a!.AsObject())
                .Where(a => a["platform"] is null || string.Equals((string?)a["platform"], call.Str("platform"), StringComparison.OrdinalIgnoreCase))
                .Select(a => a.DeepClone()).ToList(),
        };
}
