/*
 * Wraps the timecard endpoints: it computes pay-period dates, reads the current timecard and punch
 * pairs, and submits punches with or without cost allocations. Each request method reads the
 * session from AuthenticationService at call time and throws if there is none. It then builds a
 * request from the session's token, and usually its company id, and passes it to GetFromEndpoint
 * with the shared HttpClient. Responses are mapped into app models through FromExternal or through
 * constructors.
 */
using static ObsaLia.Api;
using ObsaLia.Models;
using Microsoft.Maui.Devices.Sensors;

namespace ObsaLia.Services;
public class TimecardService
{
    private readonly HttpClient httpClient;
    private readonly AuthenticationService authenticationService;
    public TimecardService(HttpClient httpClient, AuthenticationService authenticationService)
    {
        this.httpClient = httpClient;
        this.authenticationService = authenticationService;
    }

    public (DateTime startDate, DateTime endDate) GetPeriodDates(DateTime startDate)
    {
        var authResponse = authenticationService.sessionResponse ??
            throw new Exception("Session not found");

        // The end date is inclusive, hence the minus one. A start of 1 March with a 14-day period
        // gives 14 March, not 15 March.
        var endDate = startDate.AddDays(authResponse.currentPeriodDuration - 1);

        return (startDate, endDate);
    }

    public async Task<TimecardOverview?> GetCurrentTimecardOverview()
    {
        var authResponse = authenticationService.sessionResponse ??
            throw new Exception("Session not found");

        // This request takes the period start and end stored in the session, not a date from the
        // caller, and carries no company id.
        var request = new GetCurrentTimecardRequest(authResponse.sessionToken, authResponse.currentPeriodStartDate, authResponse.currentPeriodEndDate);

        try
        {
            var response = await GetFromEndpoint<GetCurrentTimecardRequest, GetCurrentTimecardResponse>(httpClient, Endpoint.getCurrentTimecardData, request, authenticationService);
            if (response is not null && response.timecard is not null)
            {
                return TimecardOverview.FromExternal(response.timecard);
            }
            // A null response or timecard yields null rather than an exception, so callers must
            // handle a missing overview.
            return null;

        }
        catch
        {
            throw;
        }
    }

    public async Task<List<TimecardPunchEvent>> GetPunchPairs(DateTime startDate, int numberOfDays)
    {
        var authResponse = authenticationService.sessionResponse ??
            throw new Exception("Session not found");

        var request = new GetPunchPairsRequest(authResponse.companyId, authResponse.sessionToken, startDate, numberOfDays, null);
            
        try
        {
            var response = await GetFromEndpoint<GetPunchPairsRequest, GetPunchPairsResponse>(httpClient, Endpoint.getPunchPairsForDateRange, request, authenticationService);
            return response.events.Select(pp => TimecardPunchEvent.FromExternal(pp)).ToList();
        }
        catch
        {
            throw;
        }
    }

    public async Task<DateTime> SubmitPunch(string punchType, Location? location)
    {
        var authResponse = authenticationService.sessionResponse ??
            throw new Exception("Session not found");

        // The punch time is the current instant as Unix epoch milliseconds. A null location sends
        // 0 for latitude, longitude and accuracy instead of leaving them out.
        var request = new PunchInOutRequest(authResponse.companyId, authResponse.sessionToken, 0, "TIME", punchType, System.DateTimeOffset.Now.ToUnixTimeMilliseconds(),null, 
            "SMART_DEVICE", 0, location?.Latitude ?? 0, location?.Longitude ?? 0, location?.Accuracy ?? 0, "");

        try
        {
            var response = await GetFromEndpoint<PunchInOutRequest, PunchInOutResponse>(httpClient, Endpoint.punchByUtcMillis, request, authenticationService);
            // When the server returns no punch time, 31 December 9999 is returned instead of null,
            // so callers must treat that date as meaning no time.
            return response.punchTime ?? new DateTime(9999, 12, 31);
        }
        catch
        {
            throw;
        }
    }

    public async Task<List<CostingLevel>?> GetCostingLevelDetails(Location? location)
    {
        var authResponse = authenticationService.sessionResponse ??
            throw new Exception("Session not found");

        var request = new GetCostingLevelDetailsRequest(authResponse.companyId, authResponse.sessionToken, 0);
        
        try
        {
            var response = await GetFromEndpoint<GetCostingLevelDetailsRequest, GetCostingLevelDetailsResponse>(httpClient, Endpoint.getCostingLevelDetails, request, authenticationService);
            // A null levels list gives null, while an empty one gives an empty list.
            return response.levels?.Select(l => new CostingLevel(l)).ToList();
        }
        catch
        {
            throw;
        }

    }

    public async Task<DateTime> SubmitPunchWithCosting(string punchType, Location? location, long[] costAllocations)
    {
        var authResponse = authenticationService.sessionResponse ??
            throw new Exception("Session not found");

        // This variant sends DateTime.UtcNow directly instead of epoch milliseconds and passes
        // costAllocations through unchanged. A missing location falls back to zeros, as in
        // SubmitPunch.
        var request = new PunchByDateWithTasksAndCostAllocationRequest(authResponse.companyId, authResponse.sessionToken, "TIME", punchType, DateTime.UtcNow, 0, null,
            "SMART_DEVICE", location?.Latitude ?? 0, location?.Longitude ?? 0, location?.Accuracy ?? 0, "", costAllocations);

        try
        {
            var response = await GetFromEndpoint<PunchByDateWithTasksAndCostAllocationRequest, PunchByDateWithTasksAndCostAllocationResponse>(httpClient, Endpoint.punchByDateWithTasksAndCostAllocation, request, authenticationService);
            // Uses the same far-future fallback date as SubmitPunch when no punch time comes back.
            return response.punchTime ?? new DateTime(9999, 12, 31);
        }
        catch
        {
            throw;
        }
    }
}
