/*
 * Declares the request and response shapes for company-scoped calls: leave balances, leave
 * history, marking a conversation viewed, unread message counts, consent messages and mobile app
 * alerts. Each request record passes companyId and sessionToken to BaseExternalRequest and adds
 * its own parameters. Each response class extends BaseExternalResponse and adds the data it
 * returns. With nullable annotations enabled, only the value-typed members marked with ? are
 * declared as possibly null.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using Microsoft.Maui.Devices;

namespace ObsaLia;

public partial class Api
{
    public record GetBalancesRequest(long companyId, string sessionToken, long employeeOid) : BaseExternalRequest(companyId, sessionToken);
    public class GetBalancesResponse : BaseExternalResponse
    {
        public class BalanceItem
        {
            public long accountId { get; init; }
            public string description { get; init; }
            /// <summary>
            /// Amounts are strings rather than numbers, so any arithmetic on them needs parsing
            /// first; the unit is carried separately.
            /// </summary>
            public string actualAmount { get; init; }
            public string availableAmount { get; init; }
            public string unit { get; init; }
        }
        
        public BalanceItem[] items { get; init; }
    }
    
    public record UpdateConversationViewedDateRequest(long companyId, string sessionToken, long messageCenterId) : BaseExternalRequest(companyId, sessionToken);
    /// <summary>
    /// Adds no members of its own, so it exposes only what the base response provides.
    /// </summary>
    public class UpdateConversationViewedDateResponse : BaseExternalResponse
    {
    }
    
    public record GetUnreadMessagesCountRequest(long companyId, string sessionToken): BaseExternalRequest(companyId, sessionToken);
    public class GetUnreadMessagesCountResponse : BaseExternalResponse
    {
        public int unreadMessagesCount { get; init; }
    }
    
    public record GetConsentMessagesRequest(long companyId, string sessionToken): BaseExternalRequest(companyId, sessionToken);
    public class GetConsentMessagesResponse : BaseExternalResponse
    {
        public class Message
        {
            public long systemConsentMessageId { get; init; }
            public string title { get; init; }
            public string message { get; init; }
            /// <summary>
            /// These three are nullable, so a message can come back without a consent id, an answer
            /// or a timestamp.
            /// </summary>
            public long? employeeConsentId { get; init; }
            public bool? approved { get; init; }
            public DateTime? dateTimeGmt { get; init; }
        }
        
        public Message[] messages { get; init; }
    }
    
    /// <summary>
    /// approved carries the answer given for the message identified by systemConsentMessageId.
    /// </summary>
    public record ConsentToMessageRequest(long companyId, string sessionToken, long systemConsentMessageId, bool approved) : BaseExternalRequest(companyId, sessionToken);
    public class ConsentToMessageResponse : BaseExternalResponse
    {
    }
    
    /// <summary>
    /// platform and appVersion are free-form strings sent alongside the company and session fields.
    /// </summary>
    public record GetMobileAppAlertsRequest(long companyId, string sessionToken, string platform, string appVersion): BaseExternalRequest(companyId, sessionToken);
    public class GetMobileAppAlertsResponse : BaseExternalResponse
    {
        public class Alert
        {
            public long id { get; init; }
            public string type { get; init; }
            public string subject { get; init; }
            public string body { get; init; }
            public bool blockUsage { get; init; }
            public string guid { get; init; }
        }
        
        public Alert[] alerts { get; init; }
    }
    
    /// <summary>
    /// start, limit and hideDuplicates are nullable, so a request can leave them unset; sort and
    /// dir are free-form strings.
    /// </summary>
    public record GetLeaveHistoryRequest(long companyId, string sessionToken, long employeeOid,
        int? start,
        int? limit,
        string sort,
        string dir,
        bool? hideDuplicates
        ) : BaseExternalRequest(companyId, sessionToken);

    public class GetLeaveHistoryResponse : BaseExternalResponse
    {
        /// <summary>
        /// Despite its plural name, each instance holds one leave entry.
        /// </summary>
        public class Items
        {
            public int id { get; init; }
            public string firstName { get; init; }
            public string lastName { get; init; }
            public string badgeNumber { get; init; }
            public string alternateCredential { get; init; }
            public string status { get; init; }
            /// <summary>
            /// Each time is given both as a DateTime and as preformatted strings, and the duration
            /// likewise appears as a float and as durationStr.
            /// </summary>
            public DateTime startDateTimeGmt { get; init; }
            public string startDateStr { get; init; }
            public DateTime endDateTimeGmt { get; init; }
            public string endDateStr { get; init; }
            public string startTimeStr { get; init; }
            public string endTimeStr { get; init; }
            public string startDateTimeStr { get; init; }
            public string endDateTimeStr { get; init; }
            public string durationStr { get; init; }
            public float duration { get; init; }
            public string accountDescription { get; init; }
            public int accountId { get; init; }
            public string comment { get; init; }
        }
        
        /// <summary>
        /// Uses a List, where the other responses use arrays.
        /// </summary>
        public List<Items> items { get; init; }
    }

}
