/*
 * Lists the user's W2 forms and downloads the document for one of them. GetW2s requests the list
 * and maps each entry to a W2 model. GetW2 validates one of those W2s, builds a report query
 * string from its ids, cost center and date range, and fetches the document bytes through the
 * pay-stub endpoint. Both read the session from AuthenticationService and throw if there is none.
 */
using static ObsaLia.Api;
using ObsaLia.Models;
using System.Globalization;
using System.Linq;

namespace ObsaLia.Services;
public class W2Service
{
    private readonly HttpClient httpClient;
    private readonly AuthenticationService authenticationService;
    public W2Service(HttpClient httpClient, AuthenticationService authenticationService)
    {
        this.httpClient = httpClient;
        this.authenticationService = authenticationService;
    }

    public async Task<List<W2>> GetW2s()
    {
        var authResponse = authenticationService.sessionResponse ??
            throw new Exception("Missing session data");

        var request = new GetW2sRequest(authResponse.companyId, authResponse.sessionToken);
        
        try
        {
            var response = await GetFromEndpoint<GetW2sRequest, GetW2sResponse>(httpClient, Endpoint.getW2s, request, authenticationService);
            // A null list from the server becomes an empty list, so callers can iterate without a
            // null check.
            if (response.w2s == null)
            {
                return new List<W2>();
            }
            return response.w2s.Select(w2 => W2.FromExternal(w2)).ToList();

        }
        catch
        {
            throw;
        }
    }

    public async Task<byte[]?> GetW2(W2 w2)
    {
        // Both the regular and the correction report fields must be present even though only one
        // set is used below, so a W2 that lacks either set is rejected.
        if (w2.Id == null || 
            w2.W2ReportId == null || 
            w2.W2cReportId == null || 
            w2.W2ReportUniqueName == null || 
            w2.W2cReportUniqueName == null ||
            w2.CostCenterId7 == null ||
            w2.Guid == null || 
            w2.StartDate == null || 
            w2.EndDate == null
        )
        {
            throw new Exception($"W2 {w2.Id} missing some required fields");
        }

        var authResponse = authenticationService.sessionResponse ??
            throw new Exception("Missing session data");

        // The uniqueName entry picks the correction report name when IsCorrection is true. The
        // report id passed below follows the same choice, so name and id refer to the same report
        // kind.
        var additionalParameters = new Dictionary<string, string>()
        {
            { "guid", w2.Guid.Value.ToString() },
            { "uniqueName", w2.IsCorrection == true ? w2.W2cReportUniqueName : w2.W2ReportUniqueName },
            {"taxW2Id", w2.Id.Value.ToString()},

        };

        // The dates use the "MM/dd/yyy" pattern in the invariant culture, so the separator stays a
        // slash. For a year of four digits this gives all four digits, for example 01/01/2023.
        var queryString = GetReportQueryString(w2.IsCorrection ? w2.W2cReportId.Value : w2.W2ReportId.Value, authResponse.companyId, (long)w2.CostCenterId7, w2.StartDate.Value.ToString("MM/dd/yyy", CultureInfo.InvariantCulture), w2.EndDate.Value.ToString("MM/dd/yyy", CultureInfo.InvariantCulture), authResponse.userId, additionalParameters);
        var request = new GetPayStubRequest(authResponse.companyId, authResponse.sessionToken, queryString);

        try
        {
            var response = await GetFromEndpoint<GetPayStubRequest, GetPayStubResponse>(httpClient, Endpoint.getPayStubs, request, authenticationService);
            // A response without a document throws here, so this path never returns null despite
            // the nullable return type.
            if (response.document == null)
            {
                throw new Exception("No W2 document in response");
            }
            return response.document;
        }
        catch
        {
            throw;
        }
    }
}
