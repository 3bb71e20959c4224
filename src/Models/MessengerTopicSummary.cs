/*
 * Adds bindable summary state to a messenger topic and derives the text and time shown for it from
 * its latest message.
 */
using System;
using static ObsaLia.Api;
using Maui.BindableProperty.Generator.Core;
using Microsoft.Maui.Controls;

namespace ObsaLia.Models;

public partial class MessengerTopicSummary : MessengerTopic
{
    [AutoBindable]
    private readonly MessengerMessage _latestMessage;

    [AutoBindable]
    private readonly long? _conversationId;
    [AutoBindable]
    private readonly bool? _youAreOwner;
    [AutoBindable]
    private readonly bool? _youAreParticipant;

    [AutoBindable]
    private readonly int _unreadMessageCount;

    /// <summary>
    /// Falls back from the latest message to the topic's own body, then to fixed text, so the bound
    /// string is never null.
    /// </summary>
    public string MessageBody => LatestMessage?.Body ?? Body ?? "No message here";

    /// <summary>
    /// Uses DateTime.MinValue when neither the message nor the topic has a time, which sorts such
    /// topics as oldest.
    /// </summary>
    public DateTime MessageDateTime => LatestMessage?.SentDateTime ?? CreationDateTime ?? DateTime.MinValue;
}
