using ObsaLia.Models;

namespace ObsaLia.ViewModels;

public partial class CertificationEditorViewModel : BindableObject
{
    /// <summary>
    /// The editor binds to this certification (a copy of the one passed in).
    /// </summary>
    [AutoBindable] private readonly Certification _currentCertification;
}
