using ObsaLia.Models;

namespace ObsaLia.ViewModels;

public partial class BankAccountEditorViewModel : BindableObject
{
    /// <summary>
    /// The editor binds to this account (a copy of the one passed in).
    /// </summary>
    [AutoBindable] private readonly Banking _currentBankAccount;
}
