// Stand-in for the mobile API server: workflow. An employee's pending profile changes ("changes", one per
// workflow, appended by the profile endpoints) and the approver's tasks: those changes (EMPLOYEE_UPDATE)
// and the Submitted leave requests (LEAVE, workflowId = workflowItemId = the leave id) of the employees of
// the approver's company; approving or denying them.
using System.Text.Json.Nodes;

namespace MobileApi;

public static class Workflow
{
    /// <summary>Item type → (workflowItemTypeId, description, the change it makes).</summary>
    static readonly Dictionary<string, (long id, string description, string change)> ItemTypes = new()
    {
        ["ChangeEmployee"] = (1, "Change Employee", "Personal Details"),
        ["ChangeEmployeeBanking"] = (2, "Change Employee Banking", "Banking"),
        ["ChangeEmployeeCertification"] = (3, "Change Employee Certification", "Certification"),
        ["ChangeEmployeeEmergencyContact"] = (4, "Change Employee Emergency Contact", "Emergency Contact"),
    };

    const long LeaveItemTypeId = 5;

    static IEnumerable<JsonObject> Changes(ServerState state) => state.List("changes").Select(c => c!.AsObject());

    /// <summary>Whether the caller approves the employee's requests: an approver of the same company.</summary>
    static bool Approves(Call call, long employeeOid)
        => (bool?)call.Employee!["isApprover"] == true
            && call.State.Employee(employeeOid)?["companyId"]?.ToString() == call.Employee["companyId"]!.ToString();

    /// <summary>By workflowId (an approver reviewing a task), else the caller's own changes of that workflow and item type.</summary>
    [Endpoint("MobileGetWorkflowChanges")]
    static object GetChanges(Call call)
    {
        var oid = (long)call.Employee!["oid"]!;
        var changes = call.Long("workflowId") is var id and > 0
            ? Changes(call.State).Where(c => (long)c["workflowId"]! == id && ((long)c["employeeOid"]! == oid || Approves(call, (long)c["employeeOid"]!)))
            : Changes(call.State).Where(c => (long)c["employeeOid"]! == oid && call.Str("workflowType") == "EMPLOYEE_UPDATE" && (string?)c["itemType"] == call.Str("workflowItemType"));
        return new
        {
            meta = Call.Meta(),
            workflowChanges = changes.SelectMany(c => c["fields"]!.AsArray().Select(f => new
            {
                workflowId = (long)c["workflowId"]!,
                companyId = (long)call.Employee["companyId"]!,
                employeeOid = (long)c["employeeOid"]!,
                workflowType = ItemTypes[(string)c["itemType"]!].description,
                workflowTypeConstant = "EMPLOYEE_UPDATE",
                name = (string?)f!["name"],
                before = (string?)f["before"],
                after = (string?)f["after"],
            })).ToList(),
        };
    }

    static object TaskData(JsonObject employee, string type, long workflowId, long itemId, long itemTypeId, string description, string? change, JsonNode? created, JsonNode? effective)
        => new
        {
            employeeOid = (long)employee["oid"]!,
            firstName = (string?)employee["firstName"],
            lastName = (string?)employee["lastName"],
            facilityStr = (string?)employee["facilityName"],
            createdByOid = (long)employee["oid"]!,
            createdByEmployee = $"{employee["firstName"]} {employee["lastName"]}",
            createdDate = DateTime.Parse((string)created!),
            change,
            workflowType = type,
            workflowId,
            workflowItemId = itemId,
            workflowItemTypeId = itemTypeId,
            workflowItemTypeDescription = description,
            effectiveDate = DateTime.Parse((string)effective!),
        };

    /// <summary>The approver's open tasks: pending changes and Submitted leave of the employees the caller approves.</summary>
    [Endpoint("MobileMauiGetWorkflowDatas")]
    static object GetTasks(Call call)
    {
        var changes = Changes(call.State).Where(c => Approves(call, (long)c["employeeOid"]!)).Select(c =>
        {
            var type = ItemTypes[(string)c["itemType"]!];
            return TaskData(call.State.Employee((long)c["employeeOid"]!)!, "EMPLOYEE_UPDATE", (long)c["workflowId"]!, (long)c["workflowItemId"]!, type.id, type.description, type.change, c["createdDate"], c["effectiveDate"]);
        });
        var leaves = Leave.Leaves(call.State).Where(l => (string?)l["status"] == "Submitted" && Approves(call, (long)l["employeeOid"]!)).Select(l =>
            TaskData(call.State.Employee((long)l["employeeOid"]!)!, "LEAVE", (long)l["id"]!, (long)l["id"]!, LeaveItemTypeId, "Leave Request",
                (string?)Leave.Account(call.State, (long)l["accountId"]!)?["description"], l["createdDate"], l["startDate"]));
        return new { meta = Call.Meta(), workflowDatas = changes.Concat(leaves).ToList() };
    }

    /// <summary>The days of a leave request, for an approver's review.</summary>
    [Endpoint("MobileMauiGetLeaveScheduleEvents")]
    static object GetLeaveScheduleEvents(Call call)
    {
        var leave = Leave.Leaves(call.State).FirstOrDefault(l => (long)l["id"]! == call.Long("leaveId") && (long)l["employeeOid"]! == call.Long("employeeOid"));
        if (leave is null || !Approves(call, (long)leave["employeeOid"]!))
        {
            return new { meta = Call.Meta(false, "Leave request not found") };
        }
        var days = leave["days"]!.AsArray().Select(d => d!.AsObject()).ToList();
        return new
        {
            meta = Call.Meta(),
            details = new
            {
                leaveId = (long)leave["id"]!,
                durationMinutes = Leave.Hours(leave) * 60,
                startDate = DateTime.Parse((string)leave["startDate"]!),
                endDate = DateTime.Parse((string)leave["endDate"]!),
                accountId = (long)leave["accountId"]!,
                type = (string?)Leave.Account(call.State, (long)leave["accountId"]!)?["description"],
            },
            events = days.Select((d, i) => new
            {
                id = i + 1,
                businessDate = DateTime.Parse((string)d["date"]!),
                totalMinutes = (double)d["hours"]! * 60,
            }).ToList(),
        };
    }

    /// <summary>
    /// Approve or deny a task: an approved change is applied to the employee and leaves the list, a denied
    /// one just leaves it; a leave request becomes Fully Approved or Disapproved.
    /// </summary>
    [Endpoint("MobileMauiActOnWorkflowTask")]
    static object Act(Call call)
    {
        var approve = call.Str("action") == "approve";
        if (call.Str("action") is not ("approve" or "deny") || !Approves(call, call.Long("employeeOid")))
        {
            return new { meta = Call.Meta(false, "The task cannot be acted on") };
        }
        if (Changes(call.State).FirstOrDefault(c => (long)c["workflowId"]! == call.Long("workflowId") && (long)c["employeeOid"]! == call.Long("employeeOid")) is { } change)
        {
            if (approve)
            {
                var employee = call.State.Employee(call.Long("employeeOid"))!;
                foreach (var (key, value) in change["apply"]!.AsObject())
                {
                    employee[key] = value?.DeepClone();
                }
            }
            call.State.List("changes").Remove(change);
            return new { meta = Call.Meta(true, approve ? "Change approved" : "Change denied") };
        }
        if (Leave.Leaves(call.State).FirstOrDefault(l => (long)l["id"]! == call.Long("workflowItemId") && (long)l["employeeOid"]! == call.Long("employeeOid") && (string?)l["status"] == "Submitted") is { } leave)
        {
            leave["status"] = approve ? "Fully Approved" : "Disapproved";
            return new { meta = Call.Meta(true, approve ? "Leave request approved" : "Leave request denied") };
        }
        return new { meta = Call.Meta(false, "Task not found") };
    }
}
