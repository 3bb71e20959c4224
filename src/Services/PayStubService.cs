/*
 * Lists the employee's pay stubs and downloads one stub's document as bytes from the web API,
 * reading company, token and user id from the session in AuthenticationService. Listing maps each
 * external pay stub through PayStub.FromExternal. Downloading first requires every report field on
 * the stub, builds a report query string with GetReportQueryString and sends it inside the request
 * body. GetTestPdfDocument fetches a fixed PDF by plain GET with no session.
 */
using ObsaLia.Models;
using System.Net.Http;
using System.Text.Json;
using static ObsaLia.Api;

namespace ObsaLia.Services
{
    public class PayStubService
    {
        // services
        private readonly HttpClient httpClient;
        private readonly AuthenticationService authenticationService;

        // constructor
        public PayStubService(HttpClient httpClient, AuthenticationService authenticationService)
        {
            this.httpClient = httpClient;
            this.authenticationService = authenticationService;
        }

        public async Task<List<PayStub>> GetPayStubs()
        {
            // Get authentication data
            var authData = authenticationService.sessionResponse ?? throw new Exception("Missing session data");

            // build request object
            var request = new PayStubRequest(companyId: authData.companyId, sessionToken: authData.sessionToken);

            try
            {
                var response = await GetFromEndpoint<PayStubRequest, PayStubResponse>(httpClient, Endpoint.getPayStubs, request, authenticationService);

                // A reply without a paystubs list is an error, while an empty list yields an empty
                // result.
                if (response.paystubs == null)
                    throw new Exception("No pay stub data in response");

                return response.paystubs.Select(ps => PayStub.FromExternal(ps)).ToList();
            }
            catch
            {
                throw;
            }
        }

        // steps to download pay stub document:
        // 1. build web service url string
        // 2. request web service to build pay stub document (GetPaystub)
        public async Task<byte[]> GetPayStub(PayStub payStub)
        {
            // All eight fields are checked up front because the code below reads .Value on them
            // and passes the strings on; any null throws before the session is read or a request
            // is sent. The message shows Id, which is blank when Id itself is null.
            if (payStub.Id == null
                || payStub.CostCenterId7 == null
                || payStub.ReportId == null
				|| payStub.ReportUniqueName == null
                || payStub.Guid == null
                || payStub.PayrollId == null
				|| payStub.StartDateStr == null
                || payStub.EndDateStr == null)
            {
                throw new Exception($"Pay Stub {payStub.Id} missing some required fields");
            }

            // Get authentication data
            var authData = authenticationService.sessionResponse ?? throw new Exception("Missing session data");

            // Build additional parameters object
            var additionalParameters = new Dictionary<string, string>()
            {
                { "stubOnly", "true" },
                { "guid", payStub.Guid.Value.ToString() },
                { "uniqueName", payStub.ReportUniqueName },
                { "payrollId", payStub.PayrollId.Value.ToString() },
                { "employeePayrollId", payStub.Id.Value.ToString() }
            };

            // build request object
            var queryString = GetReportQueryString(
                            reportId: payStub.ReportId.Value,
                            companyId: authData.companyId,
                            costCenterId7: payStub.CostCenterId7.Value,
                            startDateStr: payStub.StartDateStr,
                            endDateStr: payStub.EndDateStr,
                            userId: authData.userId,
                            reportOptions: additionalParameters);
			// The query string goes inside the request body. In the query, userId carries the
			// user id, not the session token.
			var request = new GetPayStubRequest(companyId: authData.companyId, sessionToken: authData.sessionToken, reportQueryString: queryString);

            try
            {
                var response = await GetFromEndpoint<GetPayStubRequest, GetPayStubResponse>(httpClient, Endpoint.getPayStubs, request, authenticationService);

                // The document bytes are returned as received; a null document throws instead of
                // returning an empty array.
                if (response.document == null)
                    throw new Exception("No pay stub document in response");

                return response.document;
            }
            catch
            {
                throw;
            }
        }

        public async Task<byte[]> GetTestPdfDocument()
        {
            try
            {
                HttpResponseMessage httpResponse = await httpClient.GetAsync("https://www.linuxfromscratch.org/lfs/downloads/stable/LFS-BOOK-11.3.pdf");

                // A non-success status throws with the response body as the message; on success
                // the whole body is read into memory.
                if (!httpResponse.IsSuccessStatusCode)
                {
                    throw new Exception(await httpResponse.Content.ReadAsStringAsync());
                }

                return await httpResponse.Content.ReadAsByteArrayAsync();
            }
            catch
            {
                throw;
            }
        }
    }
}
