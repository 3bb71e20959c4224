/*
 * Reads and acts on workflow tasks and their pending changes for the signed-in user. Each method
 * that sends a request reads the session from AuthenticationService and throws if there is none.
 * It builds the request from the company id, the session token and task fields, then sends it
 * through GetFromEndpoint with the shared HttpClient. GetTasks returns every task and GetTask
 * filters that list locally. The approve, deny, act and leave-event methods take a WorkflowTask
 * and require the nullable ids they use to be set before they build their requests.
 */
using static ObsaLia.Api;
using ObsaLia.Models;
using Microsoft.Extensions.Configuration;
using System.Linq;

namespace ObsaLia.Services;
public class WorkflowService
{
    private readonly HttpClient httpClient;
    private readonly AuthenticationService authenticationService;
    public WorkflowService(HttpClient httpClient, AuthenticationService authenticationService)
    {
        this.httpClient = httpClient;
        this.authenticationService = authenticationService;
    }

    /// <summary>
    /// Shared by both public GetChanges overloads. Whichever lookup is not used is sent as null:
    /// either the id or the type pair.
    /// </summary>
    private async Task<List<WorkflowChange>> GetChanges(long? workflowId, string? workflowType, string? workflowItemType)
    {
        var authResponse = authenticationService.sessionResponse ??
            throw new Exception("Missing session data");

        var request = new GetWorkflowChangesRequest(authResponse.companyId, authResponse.sessionToken, workflowId, workflowType, workflowItemType);

        try
        {
            var response = await GetFromEndpoint<GetWorkflowChangesRequest, GetWorkflowChangesResponse>(httpClient, Endpoint.getWorkflowChanges, request, authenticationService);

            return response.workflowChanges.Select(wc => WorkflowChange.FromExternal(wc)).ToList();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Looks up changes by workflow id alone, sending no type filters.
    /// </summary>
    public async Task<List<WorkflowChange>> GetChanges(long workflowId)
    {
        return await GetChanges(workflowId, null, null);
    }

    /// <summary>
    /// Looks up changes by workflow type and item type, sending no id.
    /// </summary>
    public async Task<List<WorkflowChange>> GetChanges(string workflowType, string workflowItemType)
    {
        return await GetChanges(null, workflowType, workflowItemType);
    }

    public async Task<List<WorkflowTask>> GetTasks()
    {
        var authResponse = authenticationService.sessionResponse ??
            throw new Exception("Missing session data");

        var request = new GetWorkflowTasksRequest(authResponse.companyId, authResponse.sessionToken, null);

        try
        {
            var response = await GetFromEndpoint<GetWorkflowTasksRequest, GetWorkflowTasksResponse>(httpClient, Endpoint.getWorkflowTasks, request, authenticationService);

            return response.workflowDatas.Select(wt => WorkflowTask.FromExternal(wt)).ToList();
        }
        catch
        {
            throw;
        }
    }

    public async Task<WorkflowTask?> GetTask(long workflowId)
    {
        try
        {
            // All tasks are downloaded and then filtered here. No match gives null, and more than
            // one task with the same id makes SingleOrDefault throw InvalidOperationException.
            return (await GetTasks()).Where(wt => wt.Id == workflowId).SingleOrDefault();

        }
        catch
        {
            throw;
        }
    }

    public async Task<string> ApproveTask(WorkflowTask workflowTask, List<WorkflowChange> workflowChanges)
    {
        var authResponse = authenticationService.sessionResponse ??
            throw new Exception("Missing session data");

        // EmployeeOid and ItemId are checked first because the request needs them as non-null
        // longs; the casts below would otherwise throw.
        if (workflowTask.EmployeeOid == null)
        {
            throw new Exception("Missing Employee OID");
        }

        if (workflowTask.ItemId == null)
        {
            throw new Exception("Missing Workflow Item ID");
        }

        // Field names are quoted and comma-joined. Changes named phone and email give
        // "phone","email", and an empty list gives an empty string.
        var request = new ApproveWorkflowTaskRequest(authResponse.companyId, authResponse.sessionToken, (long)workflowTask.EmployeeOid, (long)workflowTask.ItemId, string.Join(",", workflowChanges.Select(wc => $"\"{wc.FieldName}\"")), "{}");

        try
        {
            var response = await GetFromEndpoint<ApproveWorkflowTaskRequest, ApproveWorkflowTaskResponse>(httpClient, Endpoint.approveEmployeeChangeWorkflow, request, authenticationService);

            return response.message;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Needs the same two ids as ApproveTask but sends no field list.
    /// </summary>
    public async Task<string> DenyTask(WorkflowTask workflowTask)
    {
        var authResponse = authenticationService.sessionResponse ??
            throw new Exception("Missing session data");

        if (workflowTask.EmployeeOid == null)
        {
            throw new Exception("Missing Employee OID");
        }

        if (workflowTask.ItemId == null)
        {
            throw new Exception("Missing Workflow Item ID");
        }

        var request = new DenyWorkflowTaskRequest(authResponse.companyId, authResponse.sessionToken, (long)workflowTask.EmployeeOid, (long)workflowTask.ItemId);

        try
        {
            var response = await GetFromEndpoint<DenyWorkflowTaskRequest, DenyWorkflowTaskResponse>(httpClient, Endpoint.denyEmployeeChangeWorkflow, request, authenticationService);

            return response.message;
        }
        catch
        {
            throw;
        }
    }

    public async Task<string> ActOnWorkflowTask(WorkflowTask workflowTask, string action, string data)
    {
        var authResponse = authenticationService.sessionResponse ??
            throw new Exception("Missing session data");

        // Unlike approve and deny, this method also requires the task id and the task type id,
        // because its request carries them as well.
        if (workflowTask.Id == null || workflowTask.EmployeeOid == null || workflowTask.ItemId == null || workflowTask.TaskTypeId == null)
        {
            throw new Exception("Workflow Task is missing required fields");
        }

        var request = new ActOnWorkflowTaskRequest(authResponse.companyId, authResponse.sessionToken, (long)workflowTask.EmployeeOid, (long)workflowTask.Id, (long)workflowTask.ItemId, (long)workflowTask.TaskTypeId, action, data);

        try
        {
            var response = await GetFromEndpoint<ActOnWorkflowTaskRequest, ActOnWorkflowTaskResponse>(httpClient, Endpoint.actOnWorkflowTask, request, authenticationService);

            // A missing meta or message yields a fixed success text, so a successful call always
            // returns a non-null string.
            return response.meta?.message ?? "Action on task completed successfully";
        }
        catch
        {
            throw;
        }
    }

    public async Task<(LeaveDetail, List<LeaveScheduleEvent>)> GetLeaveEvents(WorkflowTask workflowTask)
    {
        var authResponse = authenticationService.sessionResponse ??
            throw new Exception("Missing session data");

        // ItemId serves as the leave id for this request, as the error message states.
        if (workflowTask.EmployeeOid == null || workflowTask.ItemId == null)
        {
            throw new Exception("Employee OID and/or Leave ID is missing on Workflow Task");
        }

        var request = new GetLeaveScheduleEventsRequest(authResponse.companyId, authResponse.sessionToken, (long)workflowTask.EmployeeOid, (long)workflowTask.ItemId);

        try
        {
            var response = await GetFromEndpoint<GetLeaveScheduleEventsRequest, GetLeaveScheduleEventsResponse>(httpClient, Endpoint.getLeaveScheduleEvents, request, authenticationService);

            // LeaveDetail is built from the whole response, and each event is mapped to a
            // LeaveScheduleEvent in the order the server sent it.
            return new(new LeaveDetail(response), response.events.Select(se => new LeaveScheduleEvent(se)).ToList());

        }
        catch
        {
            throw;
        }
    }
}
