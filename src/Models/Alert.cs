using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Models;

public partial class Alert : BindableObject
{
    [AutoBindable]
    private readonly bool _blockUsage;
    [AutoBindable]
    private readonly string _subject;
    [AutoBindable]
    private readonly string _body;
    /// <summary>
    /// The read state is kept per Guid (AlertService), so it must be a value, never null.
    /// </summary>
    [AutoBindable]
    private readonly Guid _guid;

    public Alert(Api.GetMobileAppAlertsResponse.Alert alert)
    {
        BlockUsage = alert.blockUsage;
        Subject = alert.subject;
        Body = alert.body;
        // A missing or malformed guid becomes Guid.Empty rather than failing the whole alert list;
        // all such alerts then share one read state.
        Guid = Guid.TryParse(alert.guid, out var guid) ? guid : Guid.Empty;
    }
}
