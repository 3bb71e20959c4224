// Stand-in for the mobile API server: the employee profile (details, bank accounts, certifications,
// emergency contacts, photo). The profile's values are on the employee objects in "employees" under
// the app's EmployeeProfile field names. An update does not change them: it becomes a pending change in
// "changes" whose "apply" holds the employee keys an approver's approval sets.
using System.Text.Json.Nodes;

namespace MobileApi;

public static class Profile
{
    static readonly string[] Slots = { "One", "Two", "Three", "Four" };

    static readonly string[] Keys = new[]
    {
        "firstName", "lastName", "hireDate", "rehireDate", "address1", "address2", "city", "state", "zipcode",
        "cellPhone", "homePhone", "workPhone", "primaryEmail", "secondaryEmail", "bankingChoices",
        "certificationChoices", "emergencyContactRelationshipChoices", "canSubmitModifications",
    }
        .Concat(Slots.SelectMany(s => new[] { $"employeeCertification{s}Id", $"certificationLicenseType{s}", $"certificationLicenseNumber{s}",
            $"certificationLicenseOriginalDate{s}", $"certificationLicenseEffectiveDate{s}", $"certificationLicenseExpirationDate{s}", $"certificationLicenseNotes{s}" }))
        .Concat(Slots.Take(2).SelectMany(s => new[] { $"emergencyContactId{s}", $"emergencyContactRelationshipId{s}", $"emergencyContactFirstName{s}",
            $"emergencyContactLastName{s}", $"emergencyContactPhoneNumber{s}", $"emergencyContactPhoneNumber2{s}" }))
        .ToArray();

    [Endpoint("MobileGetEmployeeProfile")]
    static object GetEmployeeProfile(Call call)
    {
        var e = call.Employee!;
        var profile = new JsonObject
        {
            ["companyId"] = (long)e["companyId"]!,
            ["employeeOid"] = (long)e["oid"]!,
            ["name"] = $"{e["firstName"]} {e["lastName"]}",
            ["birthDate"] = (string?)e["dateOfBirth"],
        };
        foreach (var key in Keys.Where(k => e[k] is not null))
        {
            profile[key] = e[key]!.DeepClone();
        }
        foreach (var (count, itemType) in new[] { ("employeeChanges", "ChangeEmployee"), ("employeeBankingChanges", "ChangeEmployeeBanking"),
            ("employeeCertificationChanges", "ChangeEmployeeCertification"), ("employeeEmergencyContactChanges", "ChangeEmployeeEmergencyContact") })
        {
            profile[count] = Pending(call).Count(c => (string?)c["itemType"] == itemType);
        }
        return new { meta = Call.Meta(), employeeProfiles = new[] { profile } };
    }

    static IEnumerable<JsonObject> Pending(Call call)
        => call.State.List("changes").Select(c => c!.AsObject()).Where(c => (long)c["employeeOid"]! == (long)call.Employee!["oid"]!);

    /// <summary>Multipart: companyId, sessionToken, employeeImageFile (base64 here). Replaces the caller's photo at once.</summary>
    [Endpoint("MobileSetEmployeePhoto")]
    static object SetEmployeePhoto(Call call)
    {
        var photos = call.State.List("photos");
        var oid = (long)call.Employee!["oid"]!;
        photos.Remove(photos.FirstOrDefault(p => (long)p!["employeeOid"]! == oid));
        photos.Add(new JsonObject { ["employeeOid"] = oid, ["guid"] = Guid.NewGuid().ToString(), ["data"] = call.Str("employeeImageFile") });
        return new { meta = Call.Meta() };
    }

    // ---- change requests ----

    /// <summary>The app's field names → the employee keys and the labels a reviewer reads.</summary>
    static readonly (string form, string key, string label)[] Details =
    {
        ("fname", "firstName", "First Name"), ("lname", "lastName", "Last Name"), ("address1", "address1", "Address (Line 1)"),
        ("address2", "address2", "Address (Line 2)"), ("city", "city", "City"), ("state", "state", "State"), ("zip", "zipcode", "Zipcode"),
        ("phone", "cellPhone", "Cell Phone Number"), ("phone2", "homePhone", "Home Phone Number"), ("phone3", "workPhone", "Work Phone Number"),
        ("businessEmail", "primaryEmail", "Work Email Address"), ("homeEmail", "secondaryEmail", "Personal Email Address"),
    };

    [Endpoint("MobileUpdatePersonalDetails")]
    static object UpdatePersonalDetails(Call call)
    {
        var form = Form(call);
        var e = call.Employee!;
        var apply = new JsonObject();
        var fields = new JsonArray();
        foreach (var (name, key, label) in Details.Where(d => Text(form[d.form]) != Text(e[d.key])))
        {
            apply[key] = Text(form[name]);
            fields.Add(Field(label, Text(e[key]), Text(form[name])));
        }
        return Submit(call, "ChangeEmployee", fields, apply);
    }

    /// <summary>An entry with its id and an empty account number asks for that account's removal.</summary>
    [Endpoint("MobileUpdateEmployeeBanking")]
    static object UpdateEmployeeBanking(Call call)
    {
        var form = Form(call);
        var records = ((string?)call.Employee!["bankingChoices"] ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries).Select(r => r.Split('#')).ToList();
        var id = Text(form["employeeBankingId"]);
        var old = records.FirstOrDefault(r => r[0] == id);
        if (id != "" && old is null)
        {
            return Reply(false, "Bank account not found");
        }
        var remove = id != "" && Text(form["accountNumber"]) == "";
        var record = remove ? null : new[]
        {
            id != "" ? id : call.State.NextId().ToString(), Text(form["accountNumber"]), Text(form["routingNumber"]), Text(form["checkingAccountSw"]),
            Text(form["payrollAllocationType"]), Text(form["payrollAllocationAmount"]), old?.ElementAtOrDefault(6) ?? "N",
        };
        var labels = new[] { "Account Number", "Routing Number", "Checking Account", "Allocation Type", "Allocation Amount" };
        var fields = new JsonArray(labels.Select((label, i) => (JsonNode)Field(label, old?.ElementAtOrDefault(i + 1) ?? "", record?[i + 1] ?? "")).ToArray());
        var updated = old is null ? records.Append(record!) : records.Select(r => r == old ? record : r).Where(r => r is not null);
        var apply = new JsonObject { ["bankingChoices"] = string.Join("&", updated.Select(r => string.Join("#", r!))) };
        return Submit(call, "ChangeEmployeeBanking", fields, apply);
    }

    /// <summary>One slot's keys; an entry with its id and no type asks for that slot's removal.</summary>
    [Endpoint("MobileUpdateEmployeeCertification")]
    static object UpdateEmployeeCertification(Call call)
    {
        var form = Form(call);
        var slot = Slots.First(s => form.ContainsKey($"employeeCertification{s}Id"));
        var remove = form[$"employeeCertification{slot}Id"] is not null && form[$"certificationLicenseType{slot}"] is null;
        var types = Choices((string?)call.Employee!["certificationChoices"]);
        return Slot(call, form, "ChangeEmployeeCertification", $"employeeCertification{slot}Id", remove, new (string, string, Func<JsonNode?, string>)[]
        {
            ($"certificationLicenseType{slot}", "Type", n => types.GetValueOrDefault(Text(n), "")),
            ($"certificationLicenseNumber{slot}", "Certification/License Number", Text),
            ($"certificationLicenseOriginalDate{slot}", "Original Certification Date", Date),
            ($"certificationLicenseEffectiveDate{slot}", "Effective Date", Date),
            ($"certificationLicenseExpirationDate{slot}", "Expiration Date", Date),
            ($"certificationLicenseNotes{slot}", "Notes", Text),
        });
    }

    /// <summary>One slot's keys; an entry with its id and no first name asks for that slot's removal.</summary>
    [Endpoint("MobileUpdateEmployeeEmergencyContact")]
    static object UpdateEmployeeEmergencyContacts(Call call)
    {
        var form = Form(call);
        var slot = Slots.First(s => form.ContainsKey($"emergencyContactId{s}"));
        var remove = form[$"emergencyContactId{slot}"] is not null && Text(form[$"emergencyContactFirstName{slot}"]) == "";
        var relationships = Choices((string?)call.Employee!["emergencyContactRelationshipChoices"]);
        return Slot(call, form, "ChangeEmployeeEmergencyContact", $"emergencyContactId{slot}", remove, new (string, string, Func<JsonNode?, string>)[]
        {
            ($"emergencyContactFirstName{slot}", "First Name", Text),
            ($"emergencyContactLastName{slot}", "Last Name", Text),
            ($"emergencyContactPhoneNumber{slot}", "Phone Number", Text),
            ($"emergencyContactPhoneNumber2{slot}", "Alternate Phone Number", Text),
            ($"emergencyContactRelationshipId{slot}", "Relationship", n => relationships.GetValueOrDefault(Text(n), "")),
        });
    }

    /// <summary>A slot's change: the id (a new one for a new entry, 0 for a removal) and each key's new value.</summary>
    static object Slot(Call call, JsonObject form, string itemType, string idKey, bool remove, (string key, string label, Func<JsonNode?, string> show)[] keys)
    {
        var e = call.Employee!;
        var id = (long?)form[idKey];
        if (id is not null && id != ((long?)e[idKey] ?? 0))
        {
            return Reply(false, "The entry was not found");
        }
        var apply = new JsonObject { [idKey] = remove ? 0 : id ?? call.State.NextId() };
        var fields = new JsonArray();
        foreach (var (key, label, show) in keys)
        {
            JsonNode? after = remove || form[key] is null ? null : key.Contains("Date") ? Date(form[key]) : form[key]!.DeepClone();
            apply[key] = after;
            fields.Add(Field(label, show(e[key]), show(after)));
        }
        return Submit(call, itemType, fields, apply);
    }

    static object Submit(Call call, string itemType, JsonArray fields, JsonObject apply)
    {
        call.State.List("changes").Add(new JsonObject
        {
            ["workflowId"] = call.State.NextId(),
            ["workflowItemId"] = call.State.NextId(),
            ["employeeOid"] = (long)call.Employee!["oid"]!,
            ["itemType"] = itemType,
            ["createdDate"] = DateTime.Now.ToString("s"),
            ["effectiveDate"] = DateTime.Today.ToString("s"),
            ["fields"] = fields,
            ["apply"] = apply,
        });
        return Reply(true, "Your change was submitted and is pending review");
    }

    static object Reply(bool success, string message) => new { success, authenticated = true, hasException = false, message };

    static JsonObject Form(Call call) => JsonNode.Parse(call.Str("formValues") ?? "{}")!.AsObject();

    static JsonObject Field(string name, string before, string after) => new() { ["name"] = name, ["before"] = before, ["after"] = after };

    static string Text(JsonNode? node) => node?.ToString() ?? "";

    /// <summary>A date as the profile keeps it (yyyy-MM-dd), from the app's ISO date-time.</summary>
    static string Date(JsonNode? node) => DateTime.TryParse(Text(node), out var d) ? d.ToString("yyyy-MM-dd") : "";

    static Dictionary<string, string> Choices(string? choices)
        => (choices ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries).Select(r => r.Split('#')).ToDictionary(r => r[0], r => r[1]);
}
