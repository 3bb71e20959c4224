/*
 * Fetches messenger data for the signed-in employee from the web API and maps the replies into the
 * app's topic and message models. Each method reads the current session from
 * AuthenticationService, throwing if there is none, builds a request carrying the company id and
 * session token, and posts it. Four methods post JSON with HttpClient and parse the body
 * themselves, while UpdateViewedDate and GetUnreadMessageCount go through the shared
 * GetFromEndpoint helper. The two topic-summary methods differ only in endpoint and in how they
 * fill ownership and creation time. Nothing is cached between calls.
 */
using ObsaLia.Models;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using static ObsaLia.Api;

namespace ObsaLia.Services
{
    public class MessageService
    {
        // services
        private readonly HttpClient httpClient;
        /// <summary>
        /// Source of sessionResponse, whose companyId, sessionToken and employeeOid every request
        /// and ownership check here depend on; it is also handed to GetFromEndpoint.
        /// </summary>
        private readonly AuthenticationService authenticationService;

        // constructor
        public MessageService(HttpClient httpClient, AuthenticationService authenticationService)
        {
            this.httpClient = httpClient;
            this.authenticationService = authenticationService;
        }

        /// <summary>
        /// Posts to the message-centers endpoint and turns each returned summary into a
        /// MessengerTopicSummary, attaching a LatestMessage when the summary carries a message id.
        /// A null reply, a null summary list or an empty one all give an empty list rather than an
        /// error.
        /// </summary>
        public async Task<List<MessengerTopicSummary>> GetMessengerTopicSummariesFromMessageCentersAsync()
        {
            // Get authentication data
            var authData = authenticationService.sessionResponse ?? throw new Exception("Missing session data");

            // build request object
            var request = new GetMessageCentersRequest(authData.companyId, authData.sessionToken);

            // The HTTP status code is not inspected; the body is parsed whatever the status, and a
            // body that is not valid JSON makes Deserialize throw JsonException, which the catch
            // below passes on unchanged.
            try
            {
                // Serialize our object to Json and POST it
                HttpResponseMessage httpResponse = await httpClient.PostAsJsonAsync(Endpoint.getMessageCenters, request);

                // Get message center response
                var apiResponse = JsonSerializer.Deserialize<GetMessageCentersResponse>(await httpResponse.Content.ReadAsStringAsync());

                // Handle message center response
                var messageTopics = new List<MessengerTopicSummary>();
                if (apiResponse?.messageCenterSummaries != null && apiResponse.messageCenterSummaries.Any())
                {
                    foreach (var summary in apiResponse.messageCenterSummaries)
                    {
                        // Ownership compares the summary's sender with the session employee, with
                        // a null sender mapped to -1: senderOid 42 and employeeOid 42 give
                        // YouAreOwner true and YouAreParticipant false, while a null sender gives
                        // owner false and participant true unless employeeOid is itself -1. The
                        // two flags are always opposite. CreationDateTime is kept as received,
                        // without local-time conversion.
                        var messageTopic = new MessengerTopicSummary
                        {
                            Id = summary.messageCenterId,
                            ConversationId = summary.conversationId,
                            SenderOid = summary.senderOid,
                            YouAreOwner = (summary.senderOid ?? -1) == authData.employeeOid,
                            YouAreParticipant = !((summary.senderOid ?? -1) == authData.employeeOid),
                            Subject = summary.subject,
                            Body = summary.body,
                            CreationDateTime = summary.creationDateTime,
                            UnreadMessageCount = summary.messagesUnreadCount
                        };

                        // If the MessageCenter item has an associated Message, set it as the latest message
                        if (summary.messageId != null)
                        {
                            // The latest message is built from the summary's message fields; IsYou
                            // follows the topic's senderOid compared with the session employee,
                            // and a null senderOid gives false when employeeOid has a value.
                            var latestMessage = new MessengerMessage
                            {
                                Id = summary.messageId,
                                MessageCenterId = summary.messageCenterId,
                                ConversationId = summary.messageConversationId,
                                SenderOid = summary.messageSenderOid,
                                SenderName = summary.messageSenderName,
                                SenderFacilityName = summary.messageSenderFacilityName,
                                IsYou = (summary.senderOid == authData.employeeOid),
                                Body = summary.messageBody,
                                SentDateTime = summary.messageSentDateTime?.ToLocalTime()
                            };

                            messageTopic.LatestMessage = latestMessage;
                        }

                        messageTopics.Add(messageTopic);
                    }
                }

                return messageTopics;
            }
            catch
            {
                // The bare rethrow keeps the original exception and stack trace, so network, JSON
                // and mapping errors reach the caller unchanged.
                throw;
            }
        }

        /// <summary>
        /// Same mapping as the message-center method but posted to the conversations endpoint,
        /// reusing the same request and response types; YouAreOwner and YouAreParticipant are not
        /// set here, and CreationDateTime is converted to local time.
        /// </summary>
        public async Task<List<MessengerTopicSummary>> GetMessengerTopicSummariesFromConversationsAsync()
        {
            // Get authentication data
            var authData = authenticationService.sessionResponse ?? throw new Exception("Missing session data");

            // build request object
            var request = new GetMessageCentersRequest(authData.companyId, authData.sessionToken);

            try
            {
                // Serialize our object to Json and POST it
                HttpResponseMessage httpResponse = await httpClient.PostAsJsonAsync(Endpoint.getConversations, request);

                // Get conversations response
                var apiResponse = JsonSerializer.Deserialize<GetMessageCentersResponse>(await httpResponse.Content.ReadAsStringAsync());

                // Handle conversations response
                var messageTopics = new List<MessengerTopicSummary>();
                if (apiResponse?.messageCenterSummaries != null && apiResponse.messageCenterSummaries.Any())
                {
                    foreach (var summary in apiResponse.messageCenterSummaries)
                    {
                        var messageTopic = new MessengerTopicSummary
                        {
                            Id = summary.messageCenterId,
                            ConversationId = summary.conversationId,
                            SenderOid = summary.senderOid,
                            Subject = summary.subject,
                            Body = summary.body,
                            CreationDateTime = summary.creationDateTime?.ToLocalTime(),
                            UnreadMessageCount = summary.messagesUnreadCount
                        };

                        // If the MessageCenter item has an associated Message, set it as the latest message
                        if (summary.messageId != null)
                        {
                            var latestMessage = new MessengerMessage
                            {
                                Id = summary.messageId,
                                MessageCenterId = summary.messageCenterId,
                                ConversationId = summary.messageConversationId,
                                SenderOid = summary.messageSenderOid,
                                SenderName = summary.messageSenderName,
                                SenderFacilityName = summary.messageSenderFacilityName,
                                IsYou = (summary.senderOid == authData.employeeOid),
                                Body = summary.messageBody,
                                SentDateTime = summary.messageSentDateTime?.ToLocalTime()
                            };

                            messageTopic.LatestMessage = latestMessage;
                        }

                        messageTopics.Add(messageTopic);
                    }
                }

                return messageTopics;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Loads the messages of one topic and resolves sender and receiver names, facilities and
        /// pictures through lookups built from the employee and facility lists in the same reply.
        /// conversationId goes into the request as given, null included.
        /// </summary>
        public async Task<List<MessengerMessage>> GetMessengerMessagesAsync(long topicId, long? conversationId)
        {
            // Get authentication data
            var authData = authenticationService.sessionResponse ?? throw new Exception("Missing session data");

            // build request object
            var request = new GetMessagesRequest(authData.companyId, authData.sessionToken, topicId, conversationId);

            try
            {
                // Serialize our object to Json and POST it
                HttpResponseMessage httpResponse = await httpClient.PostAsJsonAsync(Endpoint.getMessages, request);

                // Get messages response
                var apiResponse = JsonSerializer.Deserialize<GetMessagesResponse>(await httpResponse.Content.ReadAsStringAsync());

                // Handle messages response
                var messages = new List<MessengerMessage>();
                // The employee list is required: a reply with messages but a null employees list
                // returns an empty list. In the lookups below, facilities without an id and
                // employees without an oid are dropped, and a repeated id or oid makes
                // ToDictionary throw ArgumentException, which propagates.
                if (apiResponse?.messages != null && apiResponse.messages.Any() && apiResponse.employees != null)
                {
                    // Facility lookup; a reply without the facility list gives an empty lookup
                    var facilityLookup = (apiResponse.facilities ?? new())
                        .Where(facility => facility.id.HasValue)
                        .ToDictionary(facility => facility.id!.Value, facility => facility.description ?? "Unknown");

                    // Employee lookup
                    var employeeLookupDictionary = apiResponse.employees
                        .Where(e => e.oid.HasValue)
                        .ToDictionary(e => e.oid!.Value, e => e.fullName ?? "Unknown");

                    // Employee cost center lookup
                    var employeeCostCenterLookupDictionary = apiResponse.employees
                        .Where(e => e.oid.HasValue)
                        .ToDictionary(e => e.oid!.Value, e => e.costCenterId7 ?? 0);

                    // Employee image lookup
                    var employeeImageSourceLookupDictionary = apiResponse.employees
                        .Where(e => e.oid.HasValue && e.imageData != null)
                        .ToDictionary(e => e.oid!.Value, e =>
                        {
                            if (e.imageData == null) { return null; }
                            // ImageSource.FromStream takes a factory, so each load of the image
                            // opens a new MemoryStream over the same imageData bytes instead of
                            // sharing one consumed stream.
                            return Microsoft.Maui.Controls.ImageSource.FromStream(() => new MemoryStream(e.imageData));
                        });
                    // Fallback picture from the app package for any sender with no entry in the
                    // image lookup, which includes senders without imageData and messages with a
                    // null senderOid.
                    var defaultEmployeeImageSource = Microsoft.Maui.Controls.ImageSource.FromFile("user_default.png");

                    foreach (var message in apiResponse.messages)
                    {
                        // Lookups fall back differently: a null oid is looked up as -1 for name
                        // and image but as 0 for cost center, and an employee missing from the
                        // cost-center lookup yields cost center 0. With employee 7 at cost center
                        // 12 and facility 12 named North, sender 7 gets North, while an unknown
                        // sender gets whatever facility 0 maps to, or null. Unmatched names become
                        // Unknown. CanFilter copies the reply-level isOwner onto every message.
                        messages.Add(new MessengerMessage
                        {
                            Id = message.id,
                            MessageCenterId = message.messageCenterId,
                            ConversationId = message.conversationId,
                            SenderOid = message.senderOid,
                            SenderName = employeeLookupDictionary.GetValueOrDefault(message.senderOid ?? -1) ?? "Unknown",
                            SenderFacilityName = facilityLookup.GetValueOrDefault(employeeCostCenterLookupDictionary.GetValueOrDefault(message.senderOid ?? 0)) ?? null,
                            SenderImageSource = employeeImageSourceLookupDictionary.GetValueOrDefault(message.senderOid ?? -1) ?? defaultEmployeeImageSource,
                            IsYou = message.isYou,
                            ReceiverOid = message.receiverOid,
                            ReceiverName = employeeLookupDictionary.GetValueOrDefault(message.receiverOid ?? -1) ?? "Unknown",
                            ReceiverFacilityName = facilityLookup.GetValueOrDefault(employeeCostCenterLookupDictionary.GetValueOrDefault(message.receiverOid ?? 0)) ?? null,
                            Body = message.body,
                            SentDateTime = message.sentDateTime?.ToLocalTime(),
                            CanFilter = apiResponse.isOwner
                        });
                    }
                }
                return messages;
            }
            catch
            {
                throw;
            }

        }


        /// <summary>
        /// Posts a new message into a message center, and conversation when one is given; it
        /// returns nothing on success and reports failure only by throwing.
        /// </summary>
        public async Task SendMessageAsync(long messageCenterId, long? conversationId, string body)
        {
            // Get authentication data
            var authData = authenticationService.sessionResponse ?? throw new Exception("Missing session data");

            // build request object
            var request = new SendNewMessageRequest(authData.companyId, authData.sessionToken, messageCenterId, conversationId, body);

            try
            {
                // Serialize our object to Json and POST it
                HttpResponseMessage httpResponse = await httpClient.PostAsJsonAsync(Endpoint.sendNewMessage, request);

                // Get send message response
                var apiResponse = JsonSerializer.Deserialize<SendNewMessageResponse>(await httpResponse.Content.ReadAsStringAsync());

                // Handle response
                if (apiResponse?.meta != null)
                {
                    // success and hasException are compared to false and true, so a null in either
                    // field does not count as failure; only an explicit false success or true
                    // hasException throws, carrying the server's message.
                    if (apiResponse.meta.success == false || apiResponse.meta.hasException == true)
                    {
                        throw new Exception($"Error occurred while sending message: {apiResponse.meta.message}");
                    }
                }
                else
                {
                    // A reply whose meta is missing, or that deserializes to null, is treated as a
                    // failure even when the HTTP call itself succeeded.
                    throw new Exception("Response was empty");
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Marks a message center as viewed through GetFromEndpoint; the response object is
        /// discarded, so only an exception from the helper signals failure here.
        /// </summary>
        public async Task UpdateViewedDate(long messageCenterId)
        {
            // Get authentication data
            var authData = authenticationService.sessionResponse ?? throw new Exception("Missing session data");

            // build request object
            var request = new UpdateConversationViewedDateRequest(authData.companyId, authData.sessionToken, messageCenterId);

            try
            {
                // get data
                await GetFromEndpoint<UpdateConversationViewedDateRequest, UpdateConversationViewedDateResponse>(httpClient, Endpoint.updateConversationViewedDate, request, authenticationService);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns unreadMessagesCount from the helper's reply as is.
        /// </summary>
        public async Task<int> GetUnreadMessageCount()
        {
            // Get authentication data
            var authData = authenticationService.sessionResponse ?? throw new Exception("Missing session data");

            // build request object
            var request = new GetUnreadMessagesCountRequest(authData.companyId, authData.sessionToken);

            try
            {
                // get data
                var apiResponse = await GetFromEndpoint<GetUnreadMessagesCountRequest, GetUnreadMessagesCountResponse>(httpClient, Endpoint.getUnreadMessagesCount, request, authenticationService);
                return apiResponse.unreadMessagesCount;
            }
            catch
            {
                throw;
            }
        }
    }
}
