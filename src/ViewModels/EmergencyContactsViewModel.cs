using ObsaLia.Models;

namespace ObsaLia.ViewModels;

public partial class EmergencyContactsViewModel : BindableObject
{
    /// <summary>
    /// "N Changes Pending Review", or null to hide the banner.
    /// </summary>
    [AutoBindable] private readonly string? _warningMessage;

    /// <summary>
    /// A range collection lets the loaded contacts replace the old ones in one step.
    /// </summary>
    public ObservableRangeCollection<EmergencyContact> EmergencyContacts { get; } = new();
}
