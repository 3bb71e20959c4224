/*
 * Keeps the full message list privately and exposes a filtered, newest-first copy in Messages.
 * LoadMessages replaces the source list. FilterMessages rebuilds the visible copy for one
 * conversation, or for all of them. AddMessage appends to the source and reapplies the current
 * filter. Until LoadMessages has run, AddMessage drops the message and Messages stays empty.
 */
using ObsaLia.Models;
using ObsaLia.Utility;
using Maui.BindableProperty.Generator.Core;
using System.Collections.Generic;
using System.Linq;

namespace ObsaLia.ViewModels
{
	public partial class MessengerConversationViewModel : BindableObject
    {
        [AutoBindable]
        private readonly bool _isLoading;

        [AutoBindable]
        private readonly string _recipientName;

        [AutoBindable(DefaultValue = "string.Empty")]
        private readonly string _newMessageBody;

        [AutoBindable(DefaultValue = "false")]
        private readonly bool? _canFilter;

        public long? ConversationId { get; private set; }

        public ObservableRangeCollection<MessengerMessage> Messages { get; } =
            new ObservableRangeCollection<MessengerMessage> ();

        private List<MessengerMessage> _messages = null;

        public void LoadMessages(List<MessengerMessage> messages, long? conversationId)
        {
            _messages = messages;
            // CanFilter is true only if at least one message has CanFilter set to true. An empty
            // list gives false.
            CanFilter = messages.Any(msg => msg.CanFilter != null && msg.CanFilter.Value);
            FilterMessages(conversationId);
        }

        public void FilterMessages(long? conversationId)
        {
            Messages.Clear();
            if (_messages == null)
            {
                return;
            }

            IEnumerable<MessengerMessage> filteredMessages = _messages.AsEnumerable();
            if (conversationId != null)
            {
                // Messages with no conversation id, or an id of 0, appear in every conversation.
                // With a filter of 5, messages with ids null, 0 and 5 are kept and 7 is dropped.
                filteredMessages = filteredMessages.Where(m =>
                    m.ConversationId == null || m.ConversationId == 0 || m.ConversationId == conversationId);
            }
            ConversationId = conversationId;
            // The name comes from the first message whose IsYou is explicitly false, in source
            // order rather than date order. If no such message exists, the name is null.
            RecipientName = conversationId != null
                ? filteredMessages.Where(m => m.IsYou != null && !m.IsYou.Value)?.FirstOrDefault()?.SenderName
                : "All";
            // Sorting by SentDateTime puts the latest message at index 0.
            foreach (MessengerMessage message in filteredMessages.OrderByDescending(m => m.SentDateTime))
            { 
                Messages.Add(message);
            }
        }

        public void AddMessage(MessengerMessage message)
        {
            _messages?.Add(message);
            FilterMessages(ConversationId);
        }
    }
}
