using ObsaLia.Models;

namespace ObsaLia.ViewModels;

public partial class EmergencyContactEditorViewModel : BindableObject
{
    /// <summary>
    /// The editor binds to this contact (a copy of the one passed in).
    /// </summary>
    [AutoBindable] private readonly EmergencyContact _currentEmergencyContact;
}
