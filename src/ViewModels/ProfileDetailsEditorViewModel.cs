/*
 * Exposes one bindable profile-details object for an editor to bind.
 */
using ObsaLia.Models;

namespace ObsaLia.ViewModels;

public partial class ProfileDetailsEditorViewModel : BindableObject
{
    [AutoBindable] private readonly ProfileDetails _currentPersonalDetails;
}
