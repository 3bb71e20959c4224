/*
 * Wraps the leave-balance, leave-history, submit and cancel calls. Each method takes companyId,
 * sessionToken and employeeOid from AuthenticationService.sessionResponse and throws before any
 * request when no session is in memory. Requests go through GetFromEndpoint with the
 * authentication service passed along, and the replies are mapped into view models or a message
 * string.
 */
using static ObsaLia.Api;
using ObsaLia.Models;
using System.Globalization;
using System.Text.Json;

namespace ObsaLia.Services;

public class BenefitsService
{
    private readonly HttpClient httpClient;
    private readonly AuthenticationService authenticationService;

    public BenefitsService(HttpClient httpClient, AuthenticationService authenticationService)
    {
        this.httpClient = httpClient;
        this.authenticationService = authenticationService;
    }

    /// <summary>
    /// Returns each reply item mapped through FromExternal. Despite the nullable return type, it
    /// either returns a list or throws.
    /// </summary>
    public async Task<List<BalanceSummary>?> GetBalanceSummaries()
    {
        var authenticationResponse = authenticationService.sessionResponse ?? throw new Exception("Missing session data");

        var request = new GetBalancesRequest(authenticationResponse.companyId, authenticationResponse.sessionToken, authenticationResponse.employeeOid);

        try
        {
            var response = await GetFromEndpoint<GetBalancesRequest, GetBalancesResponse>(httpClient, Endpoint.getBalances, request, authenticationService);
            return response!.items.Select(item => BalanceSummary.FromExternal(item)).ToList();
        }
        catch
        {
            throw;
        }
    }

    public async Task<List<BenefitHistorySummary>> GetHistorySummaries()
    {
        var authenticationResponse = authenticationService.sessionResponse ?? throw new Exception("Missing session data");

        var request = new GetLeaveHistoryRequest(authenticationResponse.companyId, authenticationResponse.sessionToken, authenticationResponse.employeeOid, null, 50, null, "0", false);

        try
        {
            var response = await GetFromEndpoint<GetLeaveHistoryRequest, GetLeaveHistoryResponse>(httpClient, Endpoint.getLeaveHistory, request, authenticationService);
            return response!.items.Select(i => new BenefitHistorySummary(i)).ToList();
        } catch
        {
            throw; 
        }
    }

    /// <summary>
    /// A null leaveId becomes 0 in both the header and the request. The header and the per-day
    /// details are each serialized into JSON strings nested inside the request. Start and end dates
    /// use month-first two-digit month and day with a four-digit year, whatever the device culture.
    /// The char status is serialized as the one-character string "N".
    /// </summary>
    public async Task<string?> SubmitLeave(BalanceSummary balanceSummary, long? leaveId, DateTime startDate, DateTime endDate, string comment, List<BenefitsRequestDay> benefitsRequestDays)
    {
        var authenticationResponse = authenticationService.sessionResponse ?? throw new Exception("Session not found");

        var _leaveId = leaveId ?? 0;

        var header = new
        {
            leaveId = _leaveId,
            employeeOid = authenticationResponse.employeeOid,
            startDate = startDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture),
            endDate = endDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture),
            accountId = balanceSummary.AccountId,
            comment = comment,
            status = 'N'
        };

        // One entry per requested day, in the caller's order, carrying that day's date and hours.
        var details = benefitsRequestDays.Select(brd => new
        {
            leaveDate = brd.Date,
            hours = brd.Hours
        }).ToList();

        var request = new SubmitLeaveRequest(
            companyId: authenticationResponse.companyId,
            sessionToken: authenticationResponse.sessionToken,
            employeeOid: authenticationResponse.employeeOid,
            leaveId: _leaveId,
            leaveConfig: JsonSerializer.Serialize(header),
            selectedLeaveList: JsonSerializer.Serialize(details),
            false
        );

        try
        {
            var response = await GetFromEndpoint<SubmitLeaveRequest, SubmitLeaveResponse>(httpClient, Endpoint.submitLeave, request, authenticationService);
            // Returns the server's message, or a fixed confirmation when the reply has none.
            return response.meta?.message ?? "Submitted leave request";
        }
        catch 
        {
            throw;
        }
    }

    /// <summary>
    /// Identifies the leave to cancel by the history entry's LeaveId and AccountId, and returns the
    /// server message or a fixed fallback.
    /// </summary>
    public async Task<string?> CancelLeave(BenefitHistorySummary benefitsHistorySummary)
    {
        var authenticationResponse = authenticationService.sessionResponse ?? throw new Exception("Session not found");

        var request = new CancelLeaveRequest(
            companyId: authenticationResponse.companyId,
            sessionToken: authenticationResponse.sessionToken,
            employeeOid: authenticationResponse.employeeOid,
            leaveId: benefitsHistorySummary.LeaveId,
            accountId: benefitsHistorySummary.AccountId
        );

        try
        {
            var response = await GetFromEndpoint<CancelLeaveRequest, CancelLeaveResponse>(httpClient, Endpoint.cancelLeaveHistory, request, authenticationService);
            return response.meta?.message ?? "Cancelled leave request";
        }
        catch
        {
            throw;
        }
    }
}
