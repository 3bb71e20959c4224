/*
 * Request records and response classes for an external messaging, shift and punch API. Each
 * request passes company id and session token to the BaseExternalRequest constructor, adds its own
 * values as init-only properties, and offers a Deconstruct that unpacks everything in one fixed
 * positional order. Responses are mutable classes, or one positional record, with public
 * properties, most of them nullable. GetConversationsResponse reuses the message-center summary
 * shape. PunchInOutResponse computes a local punch time from its UTC time and an hour offset.
 */
namespace ObsaLia;

public partial class Api
{
    public partial record CancelBidForShiftRequest : BaseExternalRequest
    {
        /// <summary>
        /// Hands back the five values in this order, so positional deconstruction such as var (c,
        /// s, e, id, cb) = request binds them by position rather than by name.
        /// </summary>
        public void Deconstruct(out long companyId, out string sessionToken, out long employeeOid, out long shiftSwapId, out string callback)
        {
            companyId = this.companyId;
            sessionToken = this.sessionToken;
            employeeOid = this.employeeOid;
            shiftSwapId = this.shiftSwapId;
            callback = this.callback;
        }
    }

    /// <summary>
    /// Positional record whose only member is meta, the single value this response exposes.
    /// </summary>
    public record CancelBidForShiftResponse(Meta meta);
    
    public record PunchInOutRequest : BaseExternalRequest
    {
        /// <summary>
        /// Passes companyId and sessionToken to the base constructor, then copies the other eleven
        /// arguments unchanged. Nothing is validated, so coordinates, accuracy and the millisecond
        /// timestamp are stored exactly as given.
        /// </summary>
        public PunchInOutRequest(long companyId, string sessionToken, long scheduleEventId, string punchType, string punchTypeInOut, long punchDateTimeUtcMillis, string presenceCode, string origin, long eventId, double lat, double lon, double accuracy, string taskIds) : base(companyId, sessionToken)
        {
            this.scheduleEventId = scheduleEventId;
            this.punchType = punchType;
            this.punchTypeInOut = punchTypeInOut;
            this.punchDateTimeUtcMillis = punchDateTimeUtcMillis;
            this.presenceCode = presenceCode;
            this.origin = origin;
            this.eventId = eventId;
            this.lat = lat;
            this.lon = lon;
            this.accuracy = accuracy;
            this.taskIds = taskIds;
        }

        public long scheduleEventId { get; init; }
        public string punchType { get; init; }
        public string punchTypeInOut { get; init; }
        public long punchDateTimeUtcMillis { get; init; }
        public string presenceCode { get; init; }
        public string origin { get; init; }
        public long eventId { get; init; }
        public double lat { get; init; }
        public double lon { get; init; }
        public double accuracy { get; init; }
        public string taskIds { get; init; }

        /// <summary>
        /// The out order mirrors the constructor. Several neighbours share a type: punchType and
        /// punchTypeInOut are both strings, and lat, lon and accuracy are all doubles. Reordering
        /// either list would silently swap values without a compile error.
        /// </summary>
        public void Deconstruct(out long companyId, out string sessionToken, out long scheduleEventId, out string punchType, out string punchTypeInOut, out long punchDateTimeUtcMillis, out string presenceCode, out string origin, out long eventId, out double lat, out double lon, out double accuracy, out string taskIds)
        {
            companyId = this.companyId;
            sessionToken = this.sessionToken;
            scheduleEventId = this.scheduleEventId;
            punchType = this.punchType;
            punchTypeInOut = this.punchTypeInOut;
            punchDateTimeUtcMillis = this.punchDateTimeUtcMillis;
            presenceCode = this.presenceCode;
            origin = this.origin;
            eventId = this.eventId;
            lat = this.lat;
            lon = this.lon;
            accuracy = this.accuracy;
            taskIds = this.taskIds;
        }
    }

    public class PunchInOutResponse : BaseExternalResponse
    {
        public DateTime punchTimeLocal { get; set; }
        public DateTime punchTimeUtc { get; set; }

        /// <summary>
        /// TimeSpan.FromHours on a whole-number long can only express whole-hour offsets, so a
        /// half-hour zone cannot be represented here.
        /// </summary>
        public long utcOffsetHours { get; set; }

        /// <summary>
        /// Adds the offset to the UTC value, so the result always has a value despite the nullable
        /// type. For example, punchTimeUtc 12:00 with utcOffsetHours -5 gives 07:00. The Kind of
        /// punchTimeUtc carries over unchanged. A negative offset on an unset (minimum) DateTime
        /// would throw ArgumentOutOfRangeException.
        /// </summary>
        public DateTime? punchTime =>
            punchTimeUtc + TimeSpan.FromHours(utcOffsetHours);
    }

    public record GetMessageCentersRequest : BaseExternalRequest
    {
        public GetMessageCentersRequest(long companyId, string sessionToken) : base(companyId, sessionToken)
        {
        }

        public void Deconstruct(out long companyId, out string sessionToken)
        {
            companyId = this.companyId;
            sessionToken = this.sessionToken;
        }
    }

    public class GetMessageCentersResponse
    {
        /// <summary>
        /// Stays null until assigned; nothing here creates an empty list.
        /// </summary>
        public List<SummaryData> messageCenterSummaries { get; set; }

        public class SummaryData
        {
            public long? messageCenterId { get; set; }
            public long? senderOid { get; set; }
            public string subject { get; set; }
            public string body { get; set; }
            public int? conversationCount { get; set; }
            public long? conversationId { get; set; }
            /// <summary>
            /// Unlike its nullable neighbours, this is a plain init-only int, so it reads 0 when
            /// never set rather than null.
            /// </summary>
            public int messagesUnreadCount { get; init; }
            public long? messageId { get; set; }
            public long? messageConversationId { get; set; }
            public long? messageSenderOid { get; set; }
            public string messageSenderName { get; set; }
            public string messageSenderFacilityName { get; set; }
            public DateTime? creationDateTime { get; set; }
            public string messageBody { get; set; }
            public DateTime? messageSentDateTime { get; set; }

        }
    }

    public record GetConversationsRequest : BaseExternalRequest
    {
        public GetConversationsRequest(long companyId, string sessionToken) : base(companyId, sessionToken)
        {
        }

        public void Deconstruct(out long companyId, out string sessionToken)
        {
            companyId = this.companyId;
            sessionToken = this.sessionToken;
        }
    }

    /// <summary>
    /// Adds no members, so conversation results have exactly the same summary list as
    /// message-center results.
    /// </summary>
    public class GetConversationsResponse : GetMessageCentersResponse
    {
        
    }

    public record GetMessagesRequest : BaseExternalRequest
    {
        /// <summary>
        /// messageCenterId is required, while conversationId may be null.
        /// </summary>
        public GetMessagesRequest(long companyId, string sessionToken, long messageCenterId, long? conversationId) : base(companyId, sessionToken)
        {
            this.messageCenterId = messageCenterId;
            this.conversationId = conversationId;
        }

        public long messageCenterId { get; init; }
        public long? conversationId { get; init; }

        public void Deconstruct(out long companyId, out string sessionToken, out long messageCenterId, out long? conversationId)
        {
            companyId = this.companyId;
            sessionToken = this.sessionToken;
            messageCenterId = this.messageCenterId;
            conversationId = this.conversationId;
        }
    }

    public class GetMessagesResponse
    {
        public List<Message> messages { get; set; }
        public List<Employee> employees { get; set; }
        public List<Facility> facilities { get; set; }
        /// <summary>
        /// Nullable, so an unset value is distinguishable from false.
        /// </summary>
        public bool? isOwner { get; set; }
        public Meta meta { get; set; }
            
        public class Message
        {
            public long? id { get; set; }
            public long? messageCenterId { get; set; }
            public long? conversationId { get; set; }
            public long? senderOid { get; set; }
            public bool? isYou { get; set; }
            public long? receiverOid { get; set; }
            public string body { get; set; }
            public DateTime? sentDateTime { get; set; }
        }
            
        public class Employee
        {
            public long? oid { get; set; }
            public string fullName { get; set; }
            public long? costCenterId7 { get; set; }
            /// <summary>
            /// Raw bytes held as given; may be null.
            /// </summary>
            public byte[] imageData { get; set; }
        }
            
        public class Facility
        {
            public long? id { get; set; }
            public string description { get; set; }
        }
    }

    public record SendNewMessageRequest : BaseExternalRequest
    {
        /// <summary>
        /// Takes the same parameters as GetMessagesRequest plus the message body, in the order that
        /// Deconstruct below also follows.
        /// </summary>
        public SendNewMessageRequest(long companyId, string sessionToken, long messageCenterId, long? conversationId, string body) : base(companyId, sessionToken)
        {
            this.messageCenterId = messageCenterId;
            this.conversationId = conversationId;
            this.body = body;
        }

        public long messageCenterId { get; init; }
        public long? conversationId { get; init; }
        public string body { get; init; }

        public void Deconstruct(out long companyId, out string sessionToken, out long messageCenterId, out long? conversationId, out string body)
        {
            companyId = this.companyId;
            sessionToken = this.sessionToken;
            messageCenterId = this.messageCenterId;
            conversationId = this.conversationId;
            body = this.body;
        }
    }

    /// <summary>
    /// Carries only meta; no message data is returned here.
    /// </summary>
    public class SendNewMessageResponse
    {
        public Meta meta { get; set; }
    }
}
