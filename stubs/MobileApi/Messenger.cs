// Stand-in for the mobile API server: the messenger. A topic in seed "messageCenters" is owned by its
// sender and has one conversation per other participant; a message goes to one conversation, or to all
// when its conversationId is null. "viewed" holds when each participant last read the topic. Times in
// the seed are minutes from now; times written later are ISO 8601.
using System.Globalization;
using System.Text.Json.Nodes;

namespace MobileApi;

public static class Messenger
{
    static long Me(Call call) => (long)call.Employee!["oid"]!;

    static DateTime When(JsonNode? n)
        => n is null ? DateTime.MinValue
        : n.GetValueKind() == System.Text.Json.JsonValueKind.Number ? DateTime.Now.AddMinutes((double)n)
        : DateTime.Parse((string)n!, null, DateTimeStyles.RoundtripKind);

    static IEnumerable<JsonObject> Items(JsonObject topic, string list) => (topic[list] as JsonArray ?? new JsonArray()).Select(x => x!.AsObject());

    static bool Owns(JsonObject topic, long oid) => (long)topic["senderOid"]! == oid;

    /// <summary>The caller's own conversation in the topic (none for its owner).</summary>
    static long? MyConversation(JsonObject topic, long oid) => (long?)Items(topic, "conversations").FirstOrDefault(c => (long)c["employeeOid"]! == oid)?["id"];

    static IEnumerable<JsonObject> Topics(Call call) => call.State.List("messageCenters").Select(t => t!.AsObject())
        .Where(t => (long)t["companyId"]! == (long)call.Employee!["companyId"]! && (Owns(t, Me(call)) || MyConversation(t, Me(call)) is not null));

    static JsonObject? Topic(Call call) => Topics(call).FirstOrDefault(t => (long)t["id"]! == call.Long("messageCenterId"));

    /// <summary>The messages the caller may read, within one conversation when given (messages to all are in every one).</summary>
    static IEnumerable<JsonObject> Visible(JsonObject topic, long oid, long? conversationId = null)
    {
        var own = Owns(topic, oid) ? conversationId : MyConversation(topic, oid);
        return Items(topic, "messages").Where(m => (long?)m["conversationId"] is null || own is null || (long?)m["conversationId"] == own);
    }

    static int Unread(JsonObject topic, long oid, long? conversationId = null)
        => Visible(topic, oid, conversationId).Count(m => (long)m["senderOid"]! != oid && When(m["sent"]) > When(topic["viewed"]?[oid.ToString()]));

    /// <summary>Name and facility of an employee, or of a participant the topic names itself (no app user).</summary>
    static (string name, long? facilityId, string? facility) Person(Call call, JsonObject topic, long oid)
    {
        var p = call.State.Employee(oid) ?? Items(topic, "conversations").First(c => (long)c["employeeOid"]! == oid);
        return ((string?)p["name"] ?? $"{p["firstName"]} {p["lastName"]}", (long?)p["facilityId"], (string?)p["facilityName"]);
    }

    static object Summary(Call call, JsonObject topic, long? conversationId)
    {
        var latest = Visible(topic, Me(call), conversationId).MaxBy(m => When(m["sent"]));
        var sender = latest is null ? default : Person(call, topic, (long)latest["senderOid"]!);
        return new
        {
            messageCenterId = (long)topic["id"]!,
            senderOid = (long)topic["senderOid"]!,
            subject = (string?)topic["subject"],
            body = (string?)topic["body"],
            conversationCount = Items(topic, "conversations").Count(),
            conversationId,
            messagesUnreadCount = Unread(topic, Me(call), conversationId),
            creationDateTime = When(topic["created"]),
            messageId = (long?)latest?["id"],
            messageConversationId = (long?)latest?["conversationId"],
            messageSenderOid = (long?)latest?["senderOid"],
            messageSenderName = sender.name,
            messageSenderFacilityName = sender.facility,
            messageBody = (string?)latest?["body"],
            messageSentDateTime = latest is null ? (DateTime?)null : When(latest["sent"]),
        };
    }

    /// <summary>One summary per topic: the owner's spans all conversations, a participant's is their own.</summary>
    [Endpoint("MobileGetMessageCenters")]
    static object GetMessageCenters(Call call)
        => new { meta = Call.Meta(), messageCenterSummaries = Topics(call).Select(t => Summary(call, t, MyConversation(t, Me(call)))).ToList() };

    /// <summary>One summary per conversation the caller takes part in (the owner: each of the topic's).</summary>
    [Endpoint("MobileGetConversations")]
    static object GetConversations(Call call)
        => new
        {
            meta = Call.Meta(),
            messageCenterSummaries = Topics(call).SelectMany(t => Items(t, "conversations")
                .Where(c => Owns(t, Me(call)) || (long)c["employeeOid"]! == Me(call))
                .Select(c => Summary(call, t, (long)c["id"]!))).ToList(),
        };

    [Endpoint("MobileGetMessages")]
    static object GetMessages(Call call)
    {
        if (Topic(call) is not { } topic)
        {
            return new { meta = Call.Meta(false, "Topic not found") };
        }
        var me = Me(call);
        var owner = (long)topic["senderOid"]!;
        var messages = Visible(topic, me, call.Long("conversationId") is > 0 and var c ? c : (long?)null).Select(m =>
        {
            var conversation = Items(topic, "conversations").FirstOrDefault(x => (long)x["id"]! == (long?)m["conversationId"]);
            var sender = (long)m["senderOid"]!;
            return new
            {
                id = (long)m["id"]!,
                messageCenterId = (long)topic["id"]!,
                conversationId = (long?)m["conversationId"],
                senderOid = sender,
                isYou = sender == me,
                receiverOid = conversation is null ? (long?)null : sender == owner ? (long)conversation["employeeOid"]! : owner,
                body = (string?)m["body"],
                sentDateTime = When(m["sent"]),
            };
        }).ToList();
        var people = messages.SelectMany(m => new[] { m.senderOid, m.receiverOid }).OfType<long>().Distinct()
            .Select(oid => (oid, person: Person(call, topic, oid))).ToList();
        return new
        {
            meta = Call.Meta(),
            messages,
            employees = people.Select(p => new { oid = p.oid, fullName = p.person.name, costCenterId7 = p.person.facilityId }).ToList(),
            facilities = people.Where(p => p.person.facilityId is not null).DistinctBy(p => p.person.facilityId)
                .Select(p => new { id = p.person.facilityId, description = p.person.facility }).ToList(),
            isOwner = owner == me,
        };
    }

    /// <summary>A participant writes in their own conversation; the owner in the one given, or to all.</summary>
    [Endpoint("MobileSendNewMessage")]
    static object SendNewMessage(Call call)
    {
        var body = call.Str("body");
        if (Topic(call) is not { } topic || string.IsNullOrWhiteSpace(body))
        {
            return new { meta = Call.Meta(false, "The message could not be sent") };
        }
        var conversationId = Owns(topic, Me(call)) ? call.Long("conversationId") is > 0 and var c ? c : (long?)null : MyConversation(topic, Me(call));
        ((JsonArray)topic["messages"]!).Add(new JsonObject
        {
            ["id"] = call.State.NextId(),
            ["conversationId"] = conversationId,
            ["senderOid"] = Me(call),
            ["body"] = body,
            ["sent"] = DateTime.Now.ToString("o"),
        });
        return new { meta = Call.Meta() };
    }

    [Endpoint("MobileUpdateConversationViewedDate")]
    static object UpdateConversationViewedDate(Call call)
    {
        if (Topic(call) is not { } topic)
        {
            return new { meta = Call.Meta(false, "Topic not found") };
        }
        var viewed = topic["viewed"] as JsonObject ?? (JsonObject)(topic["viewed"] = new JsonObject());
        viewed[Me(call).ToString()] = DateTime.Now.ToString("o");
        return new { meta = Call.Meta() };
    }

    [Endpoint("MobileGetUnreadMessagesCount")]
    static object GetUnreadMessagesCount(Call call)
        => new { meta = Call.Meta(), unreadMessagesCount = Topics(call).Sum(t => Unread(t, Me(call))) };
}
