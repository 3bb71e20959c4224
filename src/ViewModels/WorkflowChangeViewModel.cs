using ObsaLia.Models;
using ObsaLia.Utility;

namespace ObsaLia.ViewModels;

public partial class WorkflowChangeViewModel : BindableObject
{
    [AutoBindable(DefaultValue = "true")] private readonly bool _isLoading;
    /// <summary>
    /// One summary per pending workflow, refilled with ReplaceRange on each load.
    /// </summary>
    public ObservableRangeCollection<WorkflowChangeSummary> WorkflowChangeSummaries { get; } = new();
}
