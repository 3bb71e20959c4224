using ObsaLia.Models;
using ObsaLia.Utility;

namespace ObsaLia.ViewModels;

public partial class W2ViewModel : BindableObject
{
    [AutoBindable(DefaultValue = "true")] private readonly bool _isLoading;
    /// <summary>
    /// Refilled with ReplaceRange on each load.
    /// </summary>
    public ObservableRangeCollection<W2> W2s { get; } = new();
}
