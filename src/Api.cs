/*
 * Sends the mobile client's JSON requests to a configurable host and turns the replies into typed
 * responses. A caller picks a URL from Endpoint, builds a request, and posts it through
 * GetFromEndpointWithoutRetry or PostEmployeeWorkflowUpdate. Each of these deserializes the body
 * and throws when the response is null or not authenticated. The login reply carries the session
 * token, roles and a comma-separated feature string, which GetUserConfig turns into UserConfig
 * flags. GetReportQueryString separately builds the query string for a PDF report request.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

using static ObsaLia.Api.Endpoint;

namespace ObsaLia;

public partial class Api
{
    internal class Endpoint
    {
        /// <summary>
        /// Read once, when the type is first used. Setting MOBILE_API_HOST later has no effect on
        /// any URL below.
        /// </summary>
        private static readonly string host = Environment.GetEnvironmentVariable("MOBILE_API_HOST") ?? "https://mobileapi.example";
        /// <summary>
        /// A missing or non-numeric MOBILE_API_PORT makes TryParse fail, so the port falls back to
        /// 50000. For example, "8443" gives 8443 and "abc" gives 50000.
        /// </summary>
        private static readonly int port = int.TryParse(Environment.GetEnvironmentVariable("MOBILE_API_PORT"), out var p) ? p : 50000;

        public static string Url => $"{host}:{port}/ta/Mobile";

        /// <summary>
        /// Static initializers run in textual order, so host and port must stay declared above
        /// these fields. If they were moved below, the fields would read an unset host and port 0
        /// when the URLs are built.
        /// </summary>
        public static readonly string authenticate = $"{Url}/ExternalServiceMobileAuthenticateFromMobileApp";
        public static readonly string logOut = $"{Url}/ExternalServiceMobileLogOut";
        public static readonly string extendSession = $"{Url}/ExternalServiceMobileExtendSession";
        public static readonly string getEmployeeProfile = $"{Url}/ExternalServiceMobileGetEmployeeProfile";
        public static readonly string getScheduleEvents = $"{Url}/ExternalServiceMobileScheduleEventsByUtcMillisRange";
        public static readonly string getCurrentTimecardData = $"{Url}/ExternalServiceMobileGetCurrentTimecardData";
        public static readonly string setEmployeePhoto = $"{Url}/ExternalServiceMobileSetEmployeePhoto";
        public static readonly string getScheduleEventsForDateRange = $"{Url}/ExternalServiceMobileGetScheduleEventsForDateRange";
        public static readonly string getPunchPairsForDateRange = $"{Url}/ExternalServiceMobileGetPunchPairsForDateRange";
        public static readonly string getOpenShifts = $"{Url}/ExternalServiceMobileGetOpenShifts";
        public static readonly string bidForShift = $"{Url}/ExternalServiceMobileBidForShift";
        public static readonly string cancelBidForShift = $"{Url}/ExternalServiceMobileCancelBidForShift";
        public static readonly string getOpenShiftBidders = $"{Url}/ExternalServiceMobileGetOpenShiftBidders";
        public static readonly string approveOpenShift = $"{Url}/ExternalServiceMobileApproveOpenShift";
        public static readonly string punchByUtcMillis = $"{Url}/ExternalServiceMobilePunchWithTasksByUtcMillis";
        public static readonly string getMessageCenters = $"{Url}/ExternalServiceMobileGetMessageCenters";
        public static readonly string getConversations = $"{Url}/ExternalServiceMobileGetConversations";
        public static readonly string getMessages = $"{Url}/ExternalServiceMobileGetMessages";
        public static readonly string sendNewMessage = $"{Url}/ExternalServiceMobileSendNewMessage";
        public static readonly string getPayStubs = $"{Url}/ExternalServiceMobileGetPayStubs";
        public static readonly string updatePersonalDetails = $"{Url}/ExternalServiceMobileUpdatePersonalDetails";
        public static readonly string updateEmployeeBanking = $"{Url}/ExternalServiceMobileUpdateEmployeeBanking";
        public static readonly string updateEmployeeCertification = $"{Url}/ExternalServiceMobileUpdateEmployeeCertification";
        public static readonly string updateEmployeeEmergencyContacts = $"{Url}/ExternalServiceMobileUpdateEmployeeEmergencyContact";
        public static readonly string getWorkflowChanges = $"{Url}/ExternalServiceMobileGetWorkflowChanges";
        public static readonly string requestOneTimeCodeLogin = $"{Url}/ExternalServiceMobileRequestAltLoginOptions";
        public static readonly string sendOneTimeCodeLogin = $"{Url}/ExternalServiceMobileSendAltLoginCode";
        public static readonly string submitOneTimeCodeLogin = $"{Url}/ExternalServiceMobileSubmitAltLoginCode";
        public static readonly string getW2s = $"{Url}/ExternalServiceMobileGetW2s";
        public static readonly string setNotificationPreference = $"{Url}/ExternalServiceMobileSetNotificationPreference";

        public static readonly string getProfileImage = $"{Url}/ExternalServiceMobileMauiGetProfileImage";
        public static readonly string getWorkflowTasks = $"{Url}/ExternalServiceMobileMauiGetWorkflowDatas";
        public static readonly string approveEmployeeChangeWorkflow = $"{Url}/ExternalServiceMobileMauiApproveEmployeeChangeWorkflow";
        public static readonly string denyEmployeeChangeWorkflow = $"{Url}/ExternalServiceMobileMauiDenyEmployeeChangeWorkflow";
        public static readonly string getBalances = $"{Url}/ExternalServiceMobileAccountBalances";
        public static readonly string updateConversationViewedDate = $"{Url}/ExternalServiceMobileUpdateConversationViewedDate";
        public static readonly string getUnreadMessagesCount = $"{Url}/ExternalServiceMobileGetUnreadMessagesCount";
        public static readonly string getConsentMessages = $"{Url}/ExternalServiceMobileMauiGetConsentMessages";
        public static readonly string consentToMessage = $"{Url}/ExternalServiceMobileMauiConsentToMessage";
        public static readonly string getMobileAppAlerts = $"{Url}/ExternalServiceMobileMauiGetMobileAppAlerts";
        public static readonly string submitLeave = $"{Url}/ExternalServiceMobileMauiSubmitLeave";
        public static readonly string getLeaveHistory = $"{Url}/ExternalServiceMobileGetLeaveHistory";
        public static readonly string cancelLeaveHistory = $"{Url}/ExternalServiceMobileCancelLeaveHistory";
        public static readonly string actOnWorkflowTask = $"{Url}/ExternalServiceMobileMauiActOnWorkflowTask";
        public static readonly string getLeaveScheduleEvents = $"{Url}/ExternalServiceMobileMauiGetLeaveScheduleEvents";
        public static readonly string getCostingLevelDetails = $"{Url}/ExternalServiceMobileMauiGetCostingLevelDetails";
        public static readonly string punchByDateWithTasksAndCostAllocation = $"{Url}/ExternalServiceMobileMauiPunchByDateWithTasksAndCostAllocation";
    }

    /// <summary>
    /// Makes a single POST with no retry. Exceptions from the HTTP call or the deserializer reach
    /// the caller unchanged. Every typed call shares this path, so every response must derive from
    /// BaseExternalResponse to expose meta.
    /// </summary>
    public static async Task<Res> GetFromEndpointWithoutRetry<Req, Res>(HttpClient httpClient, string endpointUrl, Req request, Services.AuthenticationService authenticationService)
        where Req : BaseExternalRequest
        where Res : BaseExternalResponse
    {
        Res response;
        try
        {
            var responseMessage = await httpClient.PostAsJsonAsync(endpointUrl, request);

            // The status code is not checked, so the body is parsed whatever the status. Default
            // options match property names case-sensitively, which is why response properties use
            // the server's lower-case names.
            response = JsonSerializer.Deserialize<Res>(await responseMessage.Content.ReadAsStringAsync());
        }
        catch
        {
            throw;
        }

        // A body of the JSON literal null deserializes to null and ends up here.
        if (response == null)
        {
            throw new Exception("Response was empty");
        }

        // The authenticated flag is only enforced while the authentication service holds a token.
        // When sessionToken is null, a response with authenticated false is still returned.
        if (authenticationService.sessionToken != null && !response.meta.authenticated)
        {
            throw new Exception("Your session has expired");
        }

        return response;
    }

    /// <summary>
    /// Serializes as companyId and sessionToken; request types that derive from it add their own
    /// fields. Only these can satisfy the Req constraint of GetFromEndpointWithoutRetry.
    /// </summary>
    public record BaseExternalRequest(long companyId, string sessionToken);
    public class BaseExternalResponse
    {
        public Meta meta { get; set; }
    }

    /// <summary>
    /// Each property of ExternalClassifers below is filled from the JSON property of the same name.
    /// A state absent from the response stays null.
    /// </summary>
    public record ExternalClassifier(long id, long schemeId, string uniqueName);

    public class ExternalClassifers
    {
        public ExternalClassifier AcceptedOpenShift { get; set; }
        public ExternalClassifier PendingOpenShift { get; set; }
        public ExternalClassifier RejectedOpenShift { get; set; }
        public ExternalClassifier SubmittedOpenShift { get; set; }
        public ExternalClassifier ApprovedOpenShift { get; set; }
        public ExternalClassifier FullyApprovedOpenShift { get; set; }
        public ExternalClassifier CancelledOpenShift { get; set; }
        public ExternalClassifier BypassedOpenShift { get; set; }
    }

    /// <summary>
    /// GetFromEndpointWithoutRetry reads only authenticated. Success, failure and hasException are
    /// left for callers to check.
    /// </summary>
    public class Meta
    {
        public bool success { get; set; }
        public bool failure { get; set; }
        public string message { get; set; }
        public bool authenticated { get; set; }
        public bool hasException { get; set; }
        public int totalNumber { get; set; }
    }

    /// <summary>
    /// Joins the parameters with "&amp;" without URL-encoding and with no leading "?". Any date,
    /// user id or option text containing "&amp;", "=" or spaces is passed through raw.
    /// </summary>
    public static string GetReportQueryString(
        long reportId,
        long companyId,
        long costCenterId7,
        string startDateStr,
        string endDateStr,
        string userId,
        Dictionary<string, string> reportOptions
        )
    {
        // Uses the dictionary's enumeration order. For example, {a:1, b:2} gives "a:1,b:2", and an
        // empty dictionary gives "companyReportOptions=" with no value.
        var reportOptionsString = string.Join(",", reportOptions.Select(kv => $"{kv.Key}:{kv.Value}"));

        // Only userId, reportId, companyId, the two dates, the options and costCenter7Selected
        // vary. Every other value is fixed.
        var queryParamStrings = new List<string>
            {
                // Fixed date range except for start and end dates
                $"abcefg=1",
                $"outputType=PDF",
                $"previousDays=0",
                $"dateSelection=1",
                $"cbGroup=1000001",
                $"userId={userId}",
                $"reportId={reportId}",
                $"companyId={companyId}",
                $"startDate={startDateStr}",
                $"endDate={endDateStr}",
                $"outputType=PDF",
                $"companyReportOptions={reportOptionsString}",
                $"employeeReportSubscriptionId=-1",
                $"employeeReportSaveId=-1",
                $"employeeSelected=-1",
                $"organizationSelected=-1",
                $"employeeTypeSelected=-1",
                $"PunchCompleted=-1",
                $"costCenter1Selected=-1",
                $"costCenter2Selected=-1",
                $"costCenter3Selected=-1",
                $"costCenter4Selected=-1",
                $"costCenter5Selected=-1",
                $"costCenter6Selected=-1",
                $"costCenter7Selected={costCenterId7}",
                $"grouping1PageBreak=false",
                $"grouping2PageBreak=false",
                $"limitToEmpsWithData=0",
                $"pageBreakBetweenEachEmp=0",
                $"comboBoxIsActiveOnly=A",
                $"excludeFromPayroll=All",
                $"employeeAttribute=All",
                $"queryType=Starts%20With",
                $"removeCriteriaSearchButton=1"
            };

        return string.Join("&", queryParamStrings);
    }

    /// <summary>
    /// Does not derive from BaseExternalRequest, so it cannot go through
    /// GetFromEndpointWithoutRetry. System.Text.Json writes the long keys of notificationIds as
    /// JSON property-name strings.
    /// </summary>
    internal record AuthenticationEndpointRequest(
        // companyId is a string up until this request, but it needs to be long for the rest of the app
        string companyId,
        string username,
        string pin,
        string callerId,
        string calledNumber,
        string fcmToken,
        string callback,
        string deviceInfo,
        string osType,
        string appVersion,
        Dictionary<long, Guid> notificationIds);

    public partial class AuthenticationEndpointResponse : BaseExternalResponse
    {
        /// <summary>
        /// The session token that later requests carry in BaseExternalRequest.sessionToken.
        /// </summary>
        public string sessionToken { get; set; }
        public string authenticationStatus { get; set; }
        public long companyId { get; set; }
        public long employeeOid { get; set; }
        public string userId { get; set; }
        public string badgeNumber { get; set; }
        public string pinNumber { get; set; }
        public bool useBadgeNumber { get; set; }
        public string alternateCredential { get; set; }
        public string name { get; set; }
        /// <summary>
        /// The default converter expects ISO 8601 strings; any other date format makes
        /// deserialization throw.
        /// </summary>
        public DateTime currentPeriodStartDate { get; set; }
        public DateTime currentPeriodEndDate { get; set; }
        public int currentPeriodDuration { get; set; }
        public string punchTypeConfig { get; set; }
        public bool isSCHEDULER { get; set; }
        public bool isSUPERUSER { get; set; }
        public bool isOPERATION_SUPERUSER { get; set; }
        public bool isTIMEKEEPER { get; set; }

        public bool isPUNCH_ADJUSTOR { get; set; }
        public bool isCUSTOMER { get; set; }
        public bool isAPPROVER { get; set; }
        public bool isEMPLOYEE { get; set; }
        public bool isPROVIDER { get; set; }
        public bool isTerminated { get; set; }
        /// <summary>
        /// Nullable so that a value missing from the JSON stays null rather than reading as false.
        /// </summary>
        public bool? hasNotificationPreferenceSetToMobile { get; set; }

        public ExternalClassifers classifiers { get; set; }

        public List<MobileAppNotification> mobileAppNotifications { get; set; }

        /// <summary>
        /// Checks whole tokens of punchTypeConfig by exact, case-sensitive equality after splitting
        /// on commas, with no trimming. So "MOBILE_SCHEDULE_NO_UNITFLOOR" does not set
        /// EnableSchedule, and " TIME" with a space does not set EnableTime_punch. EnableAccruals
        /// and EnablePaySummary are inverted: they are true unless their disabling token is
        /// present. For example, "MOBILE_TIMECARD,VISIT" gives EnableTimecard, EnableVisit_punch,
        /// EnableAccruals and EnablePaySummary true and all other flags false.
        /// </summary>
        public UserConfig GetUserConfig()
        {
            // A blank config yields null, not a UserConfig. Callers must handle null, and in that
            // case the two default-true flags are not applied.
            if (string.IsNullOrWhiteSpace(punchTypeConfig)) return null;

            var parts = punchTypeConfig.Split(',').ToList();
            return new UserConfig
            {
                EnableSchedule = parts.Contains("MOBILE_SCHEDULE"),
                EnableNeeds = parts.Contains("MOBILE_NEEDS"),
                EnableAvailability = parts.Contains("MOBILE_AVAILABILITY"),
                EnablePayStub = parts.Contains("MOBILE_ENABLE_PAYSTUB"),
                HideUnitFloor = parts.Contains("MOBILE_SCHEDULE_NO_UNITFLOOR"),
                EnableLeave = parts.Contains("MOBILE_ENABLE_LEAVE_TAB"),
                EnableLeaveCannotChangeHours = parts.Contains("MOBILE_LEAVE_CANNOT_CHANGE_HOURS"),
                EnableTimecard = parts.Contains("MOBILE_TIMECARD"),
                EnableAccruals = !parts.Contains("MOBILE_TIMECARD_NO_ACCOUNT_BALANCES"),
                EnablePresencePunch = parts.Contains("PRESENCE"),
                RequireGPS_punch = parts.Contains("MOBILE_REQUIRE_GPS"),
                RequireSchedule_punch = parts.Contains("MOBILE_REQUIRE_SCHEDULE"),
                EnableVisit_punch = parts.Contains("VISIT"),
                EnableTime_punch = parts.Contains("TIME"),
                EnableConfirmTasks = parts.Contains("CONFIRM_TASKS"),
                EnableRemindTasks = parts.Contains("REMIND_TASKS"),
                EnablePaySummary = !parts.Contains("MOBILE_TIMECARD_NO_PAY_SUMMARY"), // true unless disabled
                EnableAdminFillShift = parts.Contains("MOBILE_ADMIN_FILL_SHIFT"),
                AllowNonEVVPunches = parts.Contains("ALLOW_NON_EVV_PUNCHES"),
                EnableCostAllocation = parts.Contains("COST_ALLOCATION"),
                EnableShortCode = parts.Contains("SHORT_CODE_PROMPT")
            };
        }
    }


    /// <summary>
    /// Req has no constraint, and this path ignores the authentication service. It checks the
    /// top-level authenticated and success fields of ExternalWorkflowResponse instead of meta.
    /// </summary>
    public static async Task<ExternalWorkflowResponse> PostEmployeeWorkflowUpdate<Req>(HttpClient httpClient, string url, Req request)
    {
        ExternalWorkflowResponse response;
        try
        {
            var responseMessage = await httpClient.PostAsJsonAsync(url, request);

            response = JsonSerializer.Deserialize<ExternalWorkflowResponse>(await responseMessage.Content.ReadAsStringAsync());
        }
        catch
        {
            throw;
        }

        if (response == null)
        {
            throw new Exception("Response was empty");
        }

        // Checked before success, so an unauthenticated reply raises the session error even when
        // success is also false. The server's message is preferred over the fallback text when
        // present.
        if (!response.authenticated)
        {
            throw new Exception(response.message ?? "Active employee session not found");
        }

        if (!response.success)
        {
            throw new Exception(response.message ?? "Workflow request did not succeed");
        }

        return response;
    }
}
