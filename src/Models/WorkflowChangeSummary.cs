using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Models;

/// <summary>
/// The changes of one workflow, for the list of pending change requests.
/// </summary>
public partial class WorkflowChangeSummary : BindableObject
{
    [AutoBindable]
    private readonly string _title;

    [AutoBindable]
    private readonly int _changeCount;

    [AutoBindable]
    private readonly List<WorkflowChange> _changes;

    /// <summary>
    /// One summary per workflow id, in the order each id first appears; the title is that of the
    /// workflow's first change.
    /// </summary>
    public static List<WorkflowChangeSummary> FromChanges(List<WorkflowChange> workflowChanges)
    {
        return workflowChanges
            .GroupBy(wc => wc.WorkflowId)
            .Select(group => new WorkflowChangeSummary()
            {
                Title = group.First().Title,
                ChangeCount = group.Count(),
                Changes = group.ToList()
            })
            .ToList();
    }
}
