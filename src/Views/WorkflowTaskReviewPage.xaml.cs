/*
 * Shows a single workflow task for review and lets the user approve or deny it. Shell navigation
 * supplies either a workflow ID, which WorkflowService resolves into a task, or the task itself.
 * Both routes end in OnWorkflowTaskPassedInChange, which picks an item template by task type and
 * fills the view model's changes or leave events. The accept and deny handlers read the task from
 * DefaultViewModel and ask the user to confirm. They then send the action and an optional JSON
 * payload through ActOnWorkflowTask and navigate back one level.
 */
using CommunityToolkit.Maui.Markup;
using ObsaLia.Models;
using CommunityToolkit.Maui.Views;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using System.Text.Json;
using System.Security.Principal;
using CommunityToolkit.Maui.Core;
using ObsaLia.Services;
using CommunityToolkit.Maui.Alerts;
using System.Reflection;
using Maui.BindableProperty.Generator.Core;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace ObsaLia.Views;

[QueryProperty(nameof(WorkflowIdPassedIn), nameof(WorkflowIdPassedIn))]
[QueryProperty(nameof(WorkflowTaskPassedIn), nameof(WorkflowTaskPassedIn))]
public partial class WorkflowTaskReviewPage : ContentPage
{
    /// <summary>
    /// The AutoBindable generator turns these fields into bindable properties whose changes call
    /// the named handlers, so setting either query parameter starts a load.
    /// </summary>
    [AutoBindable(OnChanged = nameof(OnWorkflowIdPassedInChange))]
    readonly long _workflowIdPassedIn;
    [AutoBindable(OnChanged = nameof(OnWorkflowTaskPassedInChange))]
    readonly WorkflowTask _workflowTaskPassedIn;
    readonly WorkflowService workflowService;

    /// <summary>
    /// A single view model holds the current task and the collections the list binds to; it is
    /// created once and reused across loads rather than replaced.
    /// </summary>
    public WorkflowTaskReviewViewModel DefaultViewModel { get; } = new();


    public WorkflowTaskReviewPage(WorkflowService workflowService)
	{
        this.workflowService = workflowService;
        InitializeComponent();
	}

    /// <summary>
    /// Builds one row for an EMPLOYEE_UPDATE change: the field name in bold, then the old and new
    /// values, each bound against a WorkflowChange item.
    /// </summary>
    private static IView GetEmployeeUpdateCollectionViewItemTemplate()
    {
        var border = new Border
        {
            Padding = new Thickness(8)
        };

        var grid = new Grid
        {
            ColumnDefinitions = Columns.Define(Star)
        };

        var changeLabels = new VerticalStackLayout
        {
            new Label()
                .Bind(Label.TextProperty, nameof(WorkflowChange.FieldName))
                .Bold()
                .FontSize(18),
            new Label()
                .FormattedText(
                    new Span { Text = "Old: " }.Bold(),
                    new Span().Bind(Span.TextProperty, nameof(WorkflowChange.BeforeValue))
                ),
            new Label()
                .FormattedText(
                    new Span { Text = "New: " }.Bold(),
                    new Span().Bind(Span.TextProperty, nameof(WorkflowChange.AfterValue))
                ),
        }.Column(0);

        grid.Children.Add(changeLabels);

        border.Content = grid;
        return border;
    }

    /// <summary>
    /// Builds one row for a LEAVE day in two equal columns: the short date followed by the
    /// abbreviated weekday in parentheses, and the hours with one decimal, so 8 shows as 8.0.
    /// </summary>
    private static IView GetLeaveCollectionViewItemTemplate()
    {
        var border = new Border
        {
            Padding = new Thickness(5)
        };

        var grid = new Grid
        {
            ColumnDefinitions = Columns.Define(Star, Star)
        };

        grid.Children.Add(new Label()
            .Bind(Label.TextProperty, nameof(LeaveScheduleEvent.BusinessDate), stringFormat: "{0:d} ({0:ddd})")
            .Bold().FontSize(24).CenterVertical().Column(0));

        grid.Children.Add(new Label()
            .FormattedText(
                        new Span { Text = "Hours: " }.Bold(),
                        new Span().Bind(Span.TextProperty, nameof(LeaveScheduleEvent.TotalHours), stringFormat: "{0:F1}")
                    ).FontSize(24)
            .CenterVertical().Column(1));

        border.Content = grid;
        return border;
    }

    /// <summary>
    /// Resolves an ID into a task. A null result is ignored without a message, and an ID of zero or
    /// below only raises an alert.
    /// </summary>
    public async void OnWorkflowIdPassedInChange(long workflowId)
    {
        if (workflowId > 0)
        {
            try
            {

                var workflowTask = await workflowService.GetTask(workflowId);
                if (workflowTask != null)
                {
                    // Hands off to the task handler so that ID-based and task-based navigation
                    // share one loading path.
                    OnWorkflowTaskPassedInChange(workflowTask);

                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Workflow Change Load Error", ex.Message, "OK");
            }
        } else
        {
            await DisplayAlert("Missing Workflow ID", "No workflow ID provided", "OK");
        }
    }

    async public void OnWorkflowTaskPassedInChange(WorkflowTask workflowTask)
    {
        if (workflowTask != null)
        {
            DefaultViewModel.WorkflowTask = workflowTask;
        }

        // Loading starts only for a task that has an Id, because GetChanges below needs Id.Value.
        if (workflowTask?.Id != null) 
        {
            DefaultViewModel.ClearAllData();
            try
            {
                if (workflowTask.TaskType == "EMPLOYEE_UPDATE")
                {
                    // The template and ItemsSource are set before the fetch, so the list uses this
                    // type's layout while ReplaceRange fills the bound collection in place.
                    CollectionView.ItemTemplate(new DataTemplate(GetEmployeeUpdateCollectionViewItemTemplate));

                    CollectionView.ItemsSource = DefaultViewModel.WorkflowChanges;

                    var changes = await workflowService.GetChanges(workflowTask.Id.Value);
                    DefaultViewModel.WorkflowChanges.ReplaceRange(changes);
                }
                else if (workflowTask.TaskType == "LEAVE")
                {
                    CollectionView.ItemTemplate(new DataTemplate(GetLeaveCollectionViewItemTemplate));

                    CollectionView.ItemsSource = DefaultViewModel.LeaveScheduleEvents;

                    // GetLeaveEvents takes the whole task and returns the leave detail together
                    // with its per-day events.
                    var (leaveDetail, leaveScheduleEvents) = await workflowService.GetLeaveEvents(workflowTask);
                    DefaultViewModel.LeaveDetail = leaveDetail;
                    DefaultViewModel.LeaveScheduleEvents.ReplaceRange(leaveScheduleEvents);
                }
                else
                {
                    // This page cannot review other task types, so the user is told and sent back.
                    await DisplayAlert("Workflow Task Type Error", $"Unsupported Task Type: {workflowTask.TaskType}", "OK");
                    await Shell.Current.GoToAsync("..");

                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Workflow Details Load Error", ex.Message, "OK");
            }
        } else
        {
            DefaultViewModel.ClearAllData();
        }
    }


    /// <summary>
    /// Checks that a typed task is loaded and builds a confirmation text for its type. The approval
    /// is sent only if the user answers YES.
    /// </summary>
    private async void AcceptButton_Clicked(object sender, EventArgs e)
    {

        if (DefaultViewModel.WorkflowTask == null)
        {
            await DisplayAlert("Workflow Task Approval Error", "Missing Workflow Task", "OK");
            return;
        }

        if (DefaultViewModel.WorkflowTask.TaskType == null)
        {
            await DisplayAlert("Workflow Task Approval Error", "Workflow Task is missing a type", "OK");
            return;
        }

        string? confirmText = null;

        switch (DefaultViewModel.WorkflowTask.TaskType)
        {
            case "EMPLOYEE_UPDATE":
                confirmText = $"Are you sure you want to approve this {DefaultViewModel.WorkflowChanges.Count} field(s) change for {DefaultViewModel.WorkflowTask.EmployeeName}'s {DefaultViewModel.WorkflowTask.ActionType} request?";
                break;
            case "LEAVE":
                // Total hours are summed from the loaded events; for example, days of 8 and 4.5
                // hours give a prompt of 12.5 hours.
                confirmText = $"Are you sure you want to approve this {DefaultViewModel.LeaveScheduleEvents.Sum(se => se.TotalHours):F1} hours request for {DefaultViewModel.WorkflowTask.EmployeeName}?";
                break;
        }

        if (await DisplayAlert("Confirm Accept", confirmText, "YES", "NO"))
        {

            try
            {

                // Only EMPLOYEE_UPDATE sends a payload. ApprovedFields joins the quoted field
                // names with commas, so fields Name and Title give "Name","Title" as one string.
                // OverrideValues is the literal text {} rather than an object, so both become JSON
                // string values once serialized.
                var approvalValue = DefaultViewModel.WorkflowTask.TaskType == "EMPLOYEE_UPDATE"
                    ? new
                    {
                        DefaultViewModel.WorkflowTask.ItemId,
                        ApprovedFields = string.Join(",", from wc in DefaultViewModel.WorkflowChanges
                                                          select "\"" + wc.FieldName + "\""),
                        OverrideValues = "{}"
                    }
                    : null;
                // The service's result text is shown before returning to the previous page; on an
                // exception the user stays on this page and sees the message.
                var result = await workflowService.ActOnWorkflowTask(DefaultViewModel.WorkflowTask, "approve", approvalValue != null ? JsonSerializer.Serialize(approvalValue) : null);
                await DisplayAlert("Change Approved", result, "OK");
                await Shell.Current.GoToAsync("..");
            }
            catch (Exception ex)
            {

                await DisplayAlert("Workflow Task Approval Error", ex.Message, "OK");
            }
        }
    }

    /// <summary>
    /// Denial needs only a loaded task; the task type is not checked before the confirmation.
    /// </summary>
    private async void DenyButton_Clicked(object sender, EventArgs e)
    {
        if (DefaultViewModel.WorkflowTask == null)
        {
            await DisplayAlert("Workflow Task Denial Error", "Missing Workflow Task", "OK");
            return;
        }

        if (await DisplayAlert("Confirm Denial", $"Are you sure you want to deny this request?", "YES", "NO"))
        {

            try
            {
                // An EMPLOYEE_UPDATE denial sends only the item ID as a JSON object with an ItemId
                // property; other types send no payload.
                var denialValue = DefaultViewModel.WorkflowTask.TaskType == "EMPLOYEE_UPDATE" ? new { DefaultViewModel.WorkflowTask.ItemId } : null;
                var result = await workflowService.ActOnWorkflowTask(DefaultViewModel.WorkflowTask, "deny", denialValue != null ? JsonSerializer.Serialize(denialValue) : null);
                await DisplayAlert("Change Denied", result, "OK");
                await Shell.Current.GoToAsync("..");
            }
            catch (Exception ex)
            {

                await DisplayAlert("Workflow Task Denial Error", ex.Message, "OK");
            }
        }
    }
}
