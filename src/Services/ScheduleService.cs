/*
 * Loads schedule events for a date range from the server, taking the company id, session token and
 * default period length from the session held by AuthenticationService. Two methods send the same
 * request to the same endpoint. GetEventsInPeriod posts it itself, checks the response metadata
 * and returns the raw events. GetScheduleEventsInPeriod goes through the shared GetFromEndpoint
 * helper and maps each event to a ScheduleEvent. Both throw when no session is present, so sign-in
 * has to finish before either is called.
 */
using static ObsaLia.Api;
using CommunityToolkit.Maui.Markup;
using ObsaLia.Models;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http.Json;

namespace ObsaLia.Services;
public class ScheduleService
{
    private readonly HttpClient httpClient;
    private readonly AuthenticationService authenticationService;
    public ScheduleService(HttpClient httpClient, AuthenticationService authenticationService)
    {
        this.httpClient = httpClient;
        this.authenticationService = authenticationService;
    }

    public async Task<List<CurrentScheduleResponse.Event>> GetEventsInPeriod(DateTime startDate, int? numberOfDays = null)
    {
        // The session is read on each call, not stored, so a later sign-in or sign-out is picked
        // up.
        var authResponse = authenticationService.sessionResponse;
        if (authResponse == null)
        {
            throw new Exception("Session not found");
        }

        var companyId = authResponse.companyId;
        var sessionToken = authResponse.sessionToken;
        // A null numberOfDays falls back to the session's period length. For example, with
        // currentPeriodDuration 14, GetEventsInPeriod(start) asks for 14 days from start.
        var scheduleRequest = new GetScheduleEventsRequest(companyId, sessionToken, startDate, numberOfDays ?? authResponse.currentPeriodDuration, "SMART_DEVICE", 0, 0, 0, null);
        try
        {
            var scheduleResponse = await (await httpClient.PostAsJsonAsync(Endpoint.getScheduleEventsForDateRange, scheduleRequest)).Content.ReadFromJsonAsync<CurrentScheduleResponse>();
            if (scheduleResponse is not null && scheduleResponse.meta is not null)
            {
                // A null success or hasException fails these comparisons, so such a response is
                // treated as an error and its message is thrown.
                if (scheduleResponse.meta.success == true && scheduleResponse.meta.hasException == false)
                {
                    return scheduleResponse.events;
                }
                else
                {
                    throw new Exception(scheduleResponse.meta.message);
                }
            }
            else
            {
                throw new Exception("Response was null");
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<ScheduleEvent>> GetScheduleEventsInPeriod(DateTime startDate, int? numberOfDays = null)
    {
        var authResponse = authenticationService.sessionResponse ??
            throw new Exception("Session not found");

        var userConfig = authResponse.GetUserConfig();

        var request = new GetScheduleEventsRequest(authResponse.companyId, authResponse.sessionToken, startDate, numberOfDays ?? authResponse.currentPeriodDuration, "SMART_DEVICE", 0, 0, 0, null);

        try
        {
            var events = await GetFromEndpoint<GetScheduleEventsRequest, CurrentScheduleResponse>(httpClient, Endpoint.getScheduleEventsForDateRange, request, authenticationService);
            // The unit floor is hidden only when a user config exists and sets HideUnitFloor; a
            // missing config means false.
            return events.events.Select(se => new ScheduleEvent(se, userConfig?.HideUnitFloor ?? false)).ToList();
        }
        catch
        {
            throw;
        }
    }
}
