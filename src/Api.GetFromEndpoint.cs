/*
 * Sends a request record as JSON by POST and turns the reply body into the response type, judging
 * the outcome by the body's meta block rather than the HTTP status. An unauthenticated reply
 * triggers one reauthentication and a retry with the new session token. Other failures become
 * exceptions.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using ObsaLia.Models;
using ObsaLia;
using ObsaLia.Services;

namespace ObsaLia;

public partial class Api
{
    public record PunchByDateWithTasksAndCostAllocationRequest(
        long companyId,
        string sessionToken,
        string punchType, 
        string punchTypeInOut,
        DateTime punchDateTimeUtc,
        long eventId,
        string presenceCode,
        string origin,
        double lat,
        double lon,
        double accuracy,
        string taskIds,
        long[] costAllocations
    )
        : BaseExternalRequest(companyId, sessionToken);

    public class PunchByDateWithTasksAndCostAllocationResponse : BaseExternalResponse
    {
        public DateTime punchTimeLocal { get; set; }
        public DateTime punchTimeUtc { get; set; }

        public Int64 utcOffsetHours { get; set; }
        
        /// <summary>
        /// Shifts the UTC time by the whole-hour offset, e.g. 08:00 UTC with utcOffsetHours 2 gives
        /// 10:00.
        /// </summary>
        public DateTime? punchTime => punchTimeUtc.AddHours(utcOffsetHours);
    }
    
    public static async Task<Res> GetFromEndpoint<Req, Res>(HttpClient httpClient, string endpointUrl, Req request, AuthenticationService? authenticationService)
        where Req : BaseExternalRequest where Res : BaseExternalResponse
    {
        HttpResponseMessage response = await httpClient.PostAsJsonAsync(endpointUrl, request);

        string responseBody = await response.Content.ReadAsStringAsync();
        Res? result;

        try
        {
            result = JsonSerializer.Deserialize<Res>(responseBody);
        }
        catch (Exception)
        {
            throw;
        }

        // A body of JSON null, or one without a meta block, is treated as an empty response.
        if (result == null || result.meta == null)
        {
            throw new Exception("Response was empty");
        }
        if (result.meta.authenticated == false)
        {
            if (authenticationService != null)
            {
                if (await authenticationService.AttemptToReauthenticate())
                {
                    // The record copy keeps the request's runtime type, so the cast back to Req
                    // holds; a null token becomes an empty string.
                    var retryRequest = (Req)((BaseExternalRequest)request with { sessionToken = authenticationService.sessionToken ?? "" });
                    // Passing null for the service means a second unauthenticated reply throws
                    // instead of retrying again.
                    return await GetFromEndpoint<Req, Res>(httpClient, endpointUrl, retryRequest, null);
                }
                throw new Exception("Session could not be extended, please close and reopen the application");
            }
            throw new Exception("Session authentication failed, please close and reopen the application");
        }
        if (result.meta.success == false || result.meta.hasException)
        {
            throw new Exception(result.meta.message);
        }
        return result;
    }
}
