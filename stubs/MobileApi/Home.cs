// Stand-in for the mobile API server: Home's profile image, consent messages and the notification preference.
using System.Text.Json.Nodes;

namespace MobileApi;

public static class Home
{
    static long Oid(Call call) => (long)call.Employee!["oid"]!;

    /// <summary>The caller's photo (the last one stored for the employee), or none.</summary>
    [Endpoint("MobileMauiGetProfileImage")]
    static object GetProfileImage(Call call)
    {
        var photo = call.State.List("photos").Select(p => p!.AsObject()).LastOrDefault(p => (long)p["employeeOid"]! == Oid(call));
        return new
        {
            meta = Call.Meta(),
            profileImage = photo is null ? null : new { guid = (string?)photo["guid"], data = (string?)photo["data"], extension = (string?)photo["extension"] ?? "jpg" },
        };
    }

    static IEnumerable<JsonObject> ConsentMessages(Call call)
        => call.State.List("consentMessages").Select(m => m!.AsObject()).Where(m => (long)m["companyId"]! == (long)call.Employee!["companyId"]!);

    static JsonArray Answers(JsonObject message) => message["answers"] as JsonArray ?? (JsonArray)(message["answers"] = new JsonArray());

    /// <summary>The company's consent messages, each with the caller's answer when there is one.</summary>
    [Endpoint("MobileMauiGetConsentMessages")]
    static object GetConsentMessages(Call call)
        => new
        {
            meta = Call.Meta(),
            messages = ConsentMessages(call).Select(m =>
            {
                var answer = Answers(m).Select(a => a!.AsObject()).FirstOrDefault(a => (long)a["employeeOid"]! == Oid(call));
                return new
                {
                    systemConsentMessageId = (long)m["systemConsentMessageId"]!,
                    title = (string?)m["title"],
                    message = (string?)m["message"],
                    employeeConsentId = (long?)answer?["employeeConsentId"],
                    approved = (bool?)answer?["approved"],
                    dateTimeGmt = (DateTime?)answer?["dateTimeGmt"],
                };
            }).ToList(),
        };

    /// <summary>Records (or changes) the caller's answer to a message; a message no longer offered is refused.</summary>
    [Endpoint("MobileMauiConsentToMessage")]
    static object ConsentToMessage(Call call)
    {
        var message = ConsentMessages(call).FirstOrDefault(m => (long)m["systemConsentMessageId"]! == call.Long("systemConsentMessageId"));
        if (message is null)
        {
            return new { meta = Call.Meta(false, "This consent message is no longer available") };
        }
        var approved = call.Str("approved") == "true";
        var answers = Answers(message);
        var old = answers.FirstOrDefault(a => (long)a!["employeeOid"]! == Oid(call));
        answers.Remove(old);
        answers.Add(new JsonObject
        {
            ["employeeOid"] = Oid(call),
            ["employeeConsentId"] = (long?)old?["employeeConsentId"] ?? call.State.NextId(),
            ["approved"] = approved,
            ["dateTimeGmt"] = DateTime.UtcNow,
        });
        return new { meta = Call.Meta(message: $"You have {(approved ? "approved" : "denied")} \"{message["title"]}\"") };
    }

    /// <summary>Notifications go to the phone from now on (the next sign-in says so).</summary>
    [Endpoint("MobileSetNotificationPreference")]
    static object SetNotificationPreference(Call call)
    {
        call.Employee!["notificationPreference"] = "mobile";
        return new { meta = Call.Meta() };
    }
}
