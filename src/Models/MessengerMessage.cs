using System.Text.RegularExpressions;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Models;

public partial class MessengerMessage : BindableObject
{
    [AutoBindable]
    private readonly long? _id;
    [AutoBindable]
    private readonly long? _messageCenterId;
    [AutoBindable]
    private readonly long? _conversationId;
    [AutoBindable]
    private readonly long? _senderOid;
    [AutoBindable]
    private readonly long? _receiverOid;

    [AutoBindable]
    private readonly string _senderName;
    [AutoBindable]
    private readonly string _senderFacilityName;
    [AutoBindable]
    private readonly string _receiverName;
    [AutoBindable]
    private readonly string _receiverFacilityName;
    [AutoBindable]
    private readonly string _body;

    [AutoBindable]
    private readonly ImageSource _senderImageSource;

    [AutoBindable]
    private readonly bool? _isYou;
    [AutoBindable]
    private readonly bool? _canFilter;

    [AutoBindable]
    private readonly DateTime? _sentDateTime;

    /// <summary>
    /// The sender's name, followed by the sender's facility in parentheses when there is one, for
    /// example "Ann Lee (North Campus)". Computed on read, so it does not notify when the sender
    /// changes after binding; the service sets both before the message is shown.
    /// </summary>
    public string NameTag => string.IsNullOrWhiteSpace(SenderFacilityName)
        ? SenderName
        : $"{SenderName} ({SenderFacilityName})";

    /// <summary>
    /// Same value as NameTag, under the name the conversation page's filter action uses.
    /// </summary>
    public string FromNameTag => NameTag;

    private static readonly Regex UrlRegex = new(@"\bhttps?://[^\s<>""']+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// The http and https links in Body, in order of first appearance and each only once (the
    /// caller keys a dictionary on them); trailing sentence punctuation is not part of a link. A
    /// null body gives an empty list.
    /// </summary>
    public List<string> GetUrls()
    {
        if (string.IsNullOrEmpty(Body))
        {
            return new List<string>();
        }

        return UrlRegex.Matches(Body)
            .Select(m => m.Value.TrimEnd('.', ',', ';', ':', '!', '?', ')', ']', '}'))
            .Where(url => Uri.TryCreate(url, UriKind.Absolute, out _))
            .Distinct()
            .ToList();
    }
}
