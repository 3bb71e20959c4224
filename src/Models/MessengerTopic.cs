using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Models;

/// <summary>
/// The topic itself; MessengerTopicSummary adds the latest message, conversation and counts.
/// </summary>
public partial class MessengerTopic : BindableObject
{
    [AutoBindable]
    private readonly long? _id;
    [AutoBindable]
    private readonly long? _senderOid;
    [AutoBindable]
    private readonly string _subject;
    [AutoBindable]
    private readonly string _body;
    [AutoBindable]
    private readonly DateTime? _creationDateTime;
}
