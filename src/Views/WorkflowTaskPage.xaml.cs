/*
 * Shows a pull-to-refresh list of workflow tasks from WorkflowService, sorted with the highest
 * task id first, using an item template that is built in code rather than in XAML. Tasks load
 * through LoadTasks in two cases: when the page is navigated to, and when the refresh command
 * runs. LoadTasks sets the view model's IsLoading flag around the fetch and reports any failure in
 * an alert. Selecting a task opens the review page through Shell and passes it the task id, then
 * clears the selection.
 */
using System.Linq;
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Markup;
using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.ViewModels;
using System.Diagnostics.CodeAnalysis;
using ObsaLia.Views.Component;
using ObsaLia.Utility.Extensions;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace ObsaLia.Views;

public partial class WorkflowTaskPage : ContentPage
{
    /// <summary>
    /// Injected through the constructor and used only by LoadTasks to fetch tasks.
    /// </summary>
    private readonly WorkflowService workflowService;

    /// <summary>
    /// Created once for each page instance, so the task list and the IsLoading flag carry over
    /// between visits to the page.
    /// </summary>
    public WorkflowTaskViewModel DefaultViewModel { get; } = new WorkflowTaskViewModel();

    public WorkflowTaskPage(WorkflowService workflowService)
    {
        this.workflowService = workflowService;

        // This call must come before the lines below, which use TasksCollectionView and
        // TasksRefreshView, the XAML-named elements that it sets.
        InitializeComponent();
        // The factory runs for each item the list creates, so every row gets its own controls and
        // converter.
        TasksCollectionView.ItemTemplate(new DataTemplate(GetCollectionViewItemTemplate));

        // LoadTasks catches load errors itself, so IsRefreshing is reset and the spinner stops
        // even after a failed fetch.
        TasksRefreshView.Command = new Command(async () =>
        {
            await LoadTasks();
            TasksRefreshView.IsRefreshing = false;
        });

        // The handler runs on every navigation to this page, including returning from the review
        // page, so the list is fetched again each time the page is shown.
        NavigatedTo += WorkflowTaskPage_NavigatedTo!;
    }
    
    /// <summary>
    /// Builds one row as a two-column grid: a 50-unit icon column and a star column for the text.
    /// Both icons sit in column 0, and each is visible only when TaskType equals its parameter,
    /// "EMPLOYEE_UPDATE" or "LEAVE". For any other TaskType no icon shows. The Effective As Of line
    /// is likewise shown only for "EMPLOYEE_UPDATE".
    /// </summary>
    IView GetCollectionViewItemTemplate()
    {
        // A single converter instance is shared by every IsVisible binding in this row.
        var isEqual = new IsEqualConverter();
        
        return new Border
        {
            Padding = 8,
            Content = new Grid
            {
                ColumnDefinitions = Columns.Define(50, Star),
                Children =
                {
                    new AppThemeIconImage { Glyph = "\uF007" }
                        .Bind(VisualElement.IsVisibleProperty, nameof(WorkflowTask.TaskType), converter: isEqual, converterParameter: "EMPLOYEE_UPDATE")
                        .CenterVertical()
                        .Column(0),
                    new AppThemeIconImage { Glyph = "\uF017" }
                        .Bind(VisualElement.IsVisibleProperty, nameof(WorkflowTask.TaskType), converter: isEqual, converterParameter: "LEAVE")
                        .CenterVertical()
                        .Column(0),
                    new VerticalStackLayout
                    {
                        Children =
                        {
                            new Label
                            {
                                // The header joins two bound spans. For an ItemId of 42, the first
                                // span renders "#42: " and the employee name follows it.
                                FormattedText = new FormattedString
                                {
                                    Spans =
                                    {
                                        new Span()
                                            .Bold()
                                            .Bind(Span.TextProperty, nameof(WorkflowTask.ItemId), stringFormat: "#{0}: "),
                                        new Span()
                                            .Bold()
                                            .Bind(Span.TextProperty, nameof(WorkflowTask.EmployeeName))
                                    }
                                }
                            }.FontSize(24),
                            new Label
                            {
                                FormattedText = new FormattedString
                                {
                                    Spans =
                                    {
                                        new Span().Bold().Text("Task Type: "),
                                        new Span()
                                            .Bind(Span.TextProperty, nameof(WorkflowTask.TaskDescription))
                                    }
                                }
                            },
                            new Label
                            {
                                FormattedText = new FormattedString
                                {
                                    Spans =
                                    {
                                        new Span().Bold().Text("Action Type: "),
                                        new Span()
                                            .Bind(Span.TextProperty, nameof(WorkflowTask.ActionType))
                                    }
                                }
                            },
                            new Label
                            {
                                FormattedText = new FormattedString
                                {
                                    Spans =
                                    {
                                        new Span().Bold().Text("Details: "),
                                        new Span()
                                            .Bind(Span.TextProperty, nameof(WorkflowTask.Details))
                                    }
                                }
                            },
                            new Label
                            {
                                FormattedText = new FormattedString
                                {
                                    Spans =
                                    {
                                        new Span().Bold().Text("Created By: "),
                                        new Span()
                                            .Bind(Span.TextProperty, nameof(WorkflowTask.CreatedEmployeeName))
                                    }
                                }
                            },
                            new Label
                            {
                                FormattedText = new FormattedString
                                {
                                    Spans =
                                    {
                                        new Span().Bold().Text("Created At: "),
                                        new Span()
                                            .Bind(Span.TextProperty, nameof(WorkflowTask.CreatedDateTime))
                                    }
                                }
                            },
                            new Label
                            {
                                FormattedText = new FormattedString
                                {
                                    Spans =
                                    {
                                        new Span().Bold().Text("Effective As Of: "),
                                        new Span()
                                            .Bind(Span.TextProperty, nameof(WorkflowTask.EffectiveDate), stringFormat: "{0:d}")
                                    }
                                }
                            }
                                .Bind(VisualElement.IsVisibleProperty, nameof(WorkflowTask.TaskType), converter: isEqual, converterParameter: "EMPLOYEE_UPDATE")
                        }
                    }.Column(1)
                }
            }
        };
    }

    async Task LoadTasks()
    {
        // IsLoading is set back to false after the catch block, so it is reset whether the fetch
        // succeeds or fails.
        DefaultViewModel.IsLoading = true;
        try
        {
            var result = await workflowService.GetTasks();
            // Replaces the whole collection in one operation. Ids 3, 7 and 5 appear as 7, 5, 3.
            // Tasks whose nullable Id is null sort last, because null compares lowest.
            DefaultViewModel.WorkflowTasks.ReplaceRange(result.OrderByDescending(wt => wt.Id));
        }
        catch (Exception e)
        {
            // On failure the list keeps whatever it showed before, and only the exception message
            // is shown to the user.
            await DisplayAlert("Task Load Error", e.Message, "OK");
        }

        DefaultViewModel.IsLoading = false;
    }

    /// <summary>
    /// Declared async void because it is an event handler; LoadTasks catches load errors, so those
    /// errors do not escape here.
    /// </summary>
    async void WorkflowTaskPage_NavigatedTo(object sender, NavigatedToEventArgs e)
    {
        await LoadTasks();
    }

    async void TasksCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Clearing SelectedItem at the end of this handler raises SelectionChanged again with an
        // empty selection, and this return ignores that second call.
        if (!e.CurrentSelection.Any()) return;
        
        // Only the first selected item is used.
        var selected = (WorkflowTask)e.CurrentSelection[0];
        // The parameter key is the name of the review page's WorkflowIdPassedIn property. A task
        // with a null Id is passed as 0 by GetValueOrDefault.
        await Shell.Current.GoToAsync(nameof(WorkflowTaskReviewPage), new Dictionary<string, object>
        {
            [nameof(WorkflowTaskReviewPage.WorkflowIdPassedIn)] = selected.Id.GetValueOrDefault()
        });
        
        // So that the user can select the same task again after going back
        if (sender != null)
            ((CollectionView)sender).SelectedItem = null;
    }
}
