/*
 * Loads open shifts and their bidders from the web API and approves a bid, using the session in
 * AuthenticationService for company, token, employee and classifiers. Fetches go through
 * GetFromEndpoint and are mapped by the models' FromExternal factories, while approval posts JSON
 * directly and checks the returned Meta.
 */
using CommunityToolkit.Maui.Markup;
using ObsaLia.Models;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using static ObsaLia.Api;
using Meta = ObsaLia.Api.Meta;

namespace ObsaLia.Services
{
    public class OpenShiftsService
    {
        // services
        private readonly HttpClient httpClient;
        private readonly AuthenticationService authenticationService;

        // constructor
        public OpenShiftsService(HttpClient httpClient, AuthenticationService authenticationService)
        {
            this.httpClient = httpClient;
            this.authenticationService = authenticationService;
        }

        /// <summary>
        /// isScheduler both asks the server for shifts to approve and is passed on to
        /// OpenShift.FromExternal; shift history is not requested. A missing user config means the
        /// unit floor is not hidden.
        /// </summary>
        public async Task<List<OpenShift>> GetOpenShifts(bool isScheduler)
        {
            // Get authentication data
            var authData = authenticationService.sessionResponse ?? throw new Exception("Missing session data");
            var userConfig = authData.GetUserConfig();

            // build request object
            var request = new GetOpenShiftsRequest(
                companyId: authData.companyId,
                sessionToken: authData.sessionToken,
                employeeOid: authData.employeeOid,
                getShiftsToApprove: isScheduler,
                getShiftHistory: false,
                callback: null);

            try
            {
                var apiResponse = await GetFromEndpoint<GetOpenShiftsRequest, GetOpenShiftsResponse>(httpClient, Endpoint.getOpenShifts, request, authenticationService);

                // Null events give an empty list. Sorting is by date, then bid status, then
                // facility, then id; a shift with no bid status sorts as 100, so on the same date
                // a shift whose status value is 1 comes before one with none.
                var items = apiResponse.events == null
                    ? Enumerable.Empty<OpenShift>()
                    : apiResponse.events.Select(e => OpenShift.FromExternal(e, authData.employeeOid, userConfig?.HideUnitFloor ?? false, isScheduler, authData.classifiers))
                    .OrderBy(os => (os.Date, os.BidStatus.HasValue ? (int)os.BidStatus.Value : 100, os.Facility, os.Id));
                return items.ToList();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// One bidders request yields both the shift, rebuilt from the bidders reply, and its
        /// eligible bidders; the contractor and availability filters are sent as null.
        /// </summary>
        public async Task<(OpenShift openShift, List<OpenShiftBidder> eligibleBidders)> GetOpenShiftAndBidders(long shiftSwapId)
        {
            // Get authentication data
            var authData = authenticationService.sessionResponse ?? throw new Exception("Missing session data");

            // build request object
            var request = new GetOpenShiftBiddersRequest(
                companyId: authData.companyId,
                sessionToken: authData.sessionToken,
                shiftSwapId: shiftSwapId,
                contractorFlag: null,
                showAvailableOnly: null);

            try
            {
                var apiResponse = await GetFromEndpoint<GetOpenShiftBiddersRequest, OpenShiftBiddersResponse>(httpClient, Endpoint.getOpenShiftBidders, request, authenticationService);

                return (OpenShift.FromExternal(apiResponse, authData.classifiers), OpenShiftBidder.FromExternal(apiResponse, authData.classifiers));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Approves a single bidder. The date is checked before any request because Date.Value is
        /// read below, a null Hours is sent as an empty string, and the bidder is serialized to a
        /// JSON string holding one object with EmployeeOid and PercentCost, which the request
        /// carries as text.
        /// </summary>
        public async Task ApproveOpenShiftBid(OpenShift openShift, OpenShiftBidder openShiftBidder)
        {
            // Get authentication data
            var authData = authenticationService.sessionResponse ?? throw new Exception("Missing session data");

            // throw if any required fields are missing
            if (openShift.Date == null)
                throw new Exception("No date associated with open shift");

            // serialize requests
            var approvedBidders = new[] { new { openShiftBidder.EmployeeOid, openShiftBidder.PercentCost } };

            // build request object
            var request = new ApproveOpenShiftRequest(authData.companyId, authData.sessionToken,
                                JsonSerializer.Serialize(approvedBidders), openShift.Hours ?? "", openShift.Id,
                                null, openShift.Date.Value, 0);

            try
            {
                // Serialize our object to Json and POST it
                HttpResponseMessage httpResponse = await httpClient.PostAsJsonAsync(Endpoint.approveOpenShift, request);

                // Parse HTTP response object
                var meta = JsonSerializer.Deserialize<Meta>(await httpResponse.Content.ReadAsStringAsync());

                // Throw exception if exception within response
                if (meta != null)
                {
                    // The reply is parsed as a bare Meta; success false or hasException true
                    // throws with the server message, null fields do not count as failure, and a
                    // null parse throws Response was empty.
                    if (meta.success == false || meta.hasException == true)
                        throw new Exception(meta.message);
                }
                else
                {
                    throw new Exception("Response was empty");
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
