using ObsaLia.Models;
using ObsaLia.Utility;

namespace ObsaLia.ViewModels;

public partial class WorkflowChangeDetailViewModel : BindableObject
{
    /// <summary>
    /// The changed fields of the summary passed to the page.
    /// </summary>
    public ObservableRangeCollection<WorkflowChange> WorkflowChanges { get; } = new();
}
