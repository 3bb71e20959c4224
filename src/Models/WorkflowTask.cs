using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Models;

public partial class WorkflowTask : BindableObject
{
    /// <summary>
    /// The workflow id.
    /// </summary>
    [AutoBindable]
    private readonly long? _id;

    [AutoBindable]
    private readonly long? _employeeOid;

    /// <summary>
    /// The workflow item id; for a LEAVE task it is the leave id.
    /// </summary>
    [AutoBindable]
    private readonly long? _itemId;

    /// <summary>
    /// The workflow item type id.
    /// </summary>
    [AutoBindable]
    private readonly long? _taskTypeId;

    /// <summary>
    /// The workflow type constant: "EMPLOYEE_UPDATE" or "LEAVE".
    /// </summary>
    [AutoBindable]
    private readonly string _taskType;

    [AutoBindable]
    private readonly string _employeeName;

    [AutoBindable]
    private readonly string _taskDescription;

    [AutoBindable]
    private readonly string _actionType;

    [AutoBindable]
    private readonly string _details;

    [AutoBindable]
    private readonly string _createdEmployeeName;

    [AutoBindable]
    private readonly DateTime? _createdDateTime;

    [AutoBindable]
    private readonly DateTime? _effectiveDate;

    public static WorkflowTask FromExternal(Api.GetWorkflowTasksResponse.WorkflowTask workflowTask)
    {
        // TaskDescription is the item type's description and ActionType the change text; Details
        // lists the employee's facility, department and position, skipping blank ones.
        return new WorkflowTask()
        {
            Id = workflowTask.workflowId,
            EmployeeOid = workflowTask.employeeOid,
            ItemId = workflowTask.workflowItemId,
            TaskTypeId = workflowTask.workflowItemTypeId,
            TaskType = workflowTask.workflowType,
            EmployeeName = workflowTask.fullName,
            TaskDescription = workflowTask.workflowItemTypeDescription,
            ActionType = workflowTask.change,
            Details = string.Join(" / ", new[] { workflowTask.facilityStr, workflowTask.departmentStr, workflowTask.positionStr }
                .Where(s => !string.IsNullOrWhiteSpace(s))),
            CreatedEmployeeName = workflowTask.createdByEmployee,
            CreatedDateTime = workflowTask.createdDate,
            EffectiveDate = workflowTask.effectiveDate
        };
    }
}
