/*
 * Fetches mobile-app alerts for the current session from the API, keeps the latest list in memory,
 * and tracks which alerts the user has read as a JSON set of GUIDs in secure storage. GetAlerts
 * needs a session from AuthenticationService and replaces the in-memory list on every successful
 * call. GetAlertsFromCache reuses that list once it exists. The read-tracking methods are static
 * and share only the storage key.
 */
using static ObsaLia.Api;
using ObsaLia.Models;
using System.Text.Json;

namespace ObsaLia.Services
{
    public class AlertService
    {
        private readonly static string ReadAlertKey = "readAlertGuids";
        private readonly HttpClient httpClient;
        private readonly AuthenticationService authenticationService;
        /// <summary>
        /// Null until the first successful GetAlerts; an empty list still counts as cached and is
        /// returned without refetching.
        /// </summary>
        private List<Alert>? alerts;

        public AlertService(HttpClient httpClient, AuthenticationService authenticationService)
        {
            this.httpClient = httpClient;
            this.authenticationService = authenticationService;
        }

        public async Task<List<Alert>> GetAlerts()
        {
            AuthenticationEndpointResponse sessionResponse = authenticationService.sessionResponse ?? throw new Exception("Missing session data");
            // Besides company and session token, the request carries the platform name and the
            // current app version.
            GetMobileAppAlertsRequest request = new(sessionResponse.companyId, sessionResponse.sessionToken, DeviceInfo.Current.Platform.ToString(), VersionTracking.CurrentVersion);

            try
            {
                GetMobileAppAlertsResponse response = await GetFromEndpoint<GetMobileAppAlertsRequest, GetMobileAppAlertsResponse>(httpClient, Endpoint.getMobileAppAlerts, request, authenticationService);

                alerts = response.alerts.Select(item => new Alert(item)).ToList();

                return alerts;
            }
            catch
            {
                throw;
            }
        }
        public async Task<List<Alert>> GetAlertsFromCache()
        {
            try
            { 
                return alerts ?? await GetAlerts();
            }
            catch { throw; }
        }
        public static async Task<HashSet<Guid>> GetReadGuids()
        {
            try
            {
                string? readGuids = await SecureStorage.GetAsync(ReadAlertKey);

                // A missing key means nothing has been read yet, so an empty set is returned.
                if (readGuids == null)
                {
                    return new HashSet<Guid>();
                }

                HashSet<Guid>? readGuidList = JsonSerializer.Deserialize<HashSet<Guid>>(readGuids);
                return readGuidList ?? new HashSet<Guid>();
            }
            catch { throw; }
        }
        public static async Task MarkAsRead(List<Models.Alert> alerts)
        {
            // An empty list returns before touching secure storage.
            if (!alerts.Any())
            {
                return;
            }

            HashSet<Guid> readAlertGuids = new();

            try
            {
                string? readGuids = await SecureStorage.GetAsync(ReadAlertKey);
                if (readGuids != null)
                {
                    // Read as a list here, while GetReadGuids reads the same stored JSON array as
                    // a hash set; both forms parse it.
                    List<Guid>? readGuidList = JsonSerializer.Deserialize<List<Guid>>(readGuids);

                    if (readGuidList != null && readGuidList.Any())
                    {
                        readAlertGuids.UnionWith(readGuidList);
                    }
                }

                // The set drops duplicates, so marking an already-read alert again leaves the
                // stored set unchanged, and the whole merged set is written back.
                readAlertGuids.UnionWith(alerts.Select(a => a.Guid));

                await SecureStorage.SetAsync(ReadAlertKey, JsonSerializer.Serialize(readAlertGuids));
            }
            catch { throw; }
        }
    }
}
