/*
 * Holds review state for a workflow task: the task and its leave detail as generated bindable
 * properties, plus observable collections of workflow changes and leave schedule events.
 */
using CommunityToolkit.Maui.Markup;
using Maui.BindableProperty.Generator.Core;
using Microsoft.Maui.Controls;
using ObsaLia.Utility.Extensions;
using ObsaLia.Models;
using ObsaLia.Utility;
using ObsaLia.Views.Drawables;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace ObsaLia.Views;

public partial class WorkflowTaskReviewViewModel : BindableObject
{
    [AutoBindable] private readonly WorkflowTask _workflowTask;
    [AutoBindable] private readonly LeaveDetail _leaveDetail;
    /// <summary>
    /// The collections are get-only, so bindings keep the same instance while only its contents
    /// change.
    /// </summary>
    public ObservableRangeCollection<WorkflowChange> WorkflowChanges { get; } = new();
    public ObservableRangeCollection<LeaveScheduleEvent> LeaveScheduleEvents { get; } = new();



    public WorkflowTaskReviewViewModel()
    {
    }

    /// <summary>
    /// Only the workflow changes are emptied; leave schedule events, the task and the leave detail
    /// stay as they are.
    /// </summary>
    public void ClearAllData()
    {
        WorkflowChanges.Clear();
    }
}
