/*
 * Shows a refreshable list of workflow change summaries for a workflow type and item type passed
 * in as Shell query parameters. Setting the item type, pulling to refresh or clicking the refresh
 * toolbar item each runs the same load through the injected WorkflowService. The load fills the
 * page's WorkflowChangeViewModel binding context. Selecting a summary opens the detail page and
 * then clears the selection.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.ViewModels;

namespace ObsaLia.Views;

[QueryProperty(nameof(WorkflowType),nameof(WorkflowType))]
[QueryProperty(nameof(WorkflowItemType),nameof(WorkflowItemType))]
public partial class WorkflowChangePage : ContentPage
{
    public static readonly BindableProperty WorkflowTypeProperty = BindableProperty.Create(nameof(WorkflowType), typeof(string), typeof(WorkflowChangePage),propertyChanged: null,defaultBindingMode: BindingMode.OneWay);
    /// <summary>
    /// Only the item type has a change callback, so a load starts when this value is set; if
    /// WorkflowType is still null then, the missing-parameter alert is shown instead.
    /// </summary>
    public static readonly BindableProperty WorkflowItemTypeProperty = BindableProperty.Create(nameof(WorkflowItemType), typeof(string), typeof(WorkflowChangePage),propertyChanged: OnWorkflowItemTypePropertyChanged,defaultBindingMode: BindingMode.OneWay);

    public string WorkflowType
    {
        get => (string)GetValue(WorkflowTypeProperty);
        set => SetValue(WorkflowTypeProperty, value);
    }

    public string WorkflowItemType
    {
        get => (string)GetValue(WorkflowItemTypeProperty);
        set => SetValue(WorkflowItemTypeProperty, value);
    }

    private static void OnWorkflowItemTypePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((WorkflowChangePage)bindable).OnWorkflowItemTypeChanged();
    }

    private readonly WorkflowService workflowService;
    public WorkflowChangePage(WorkflowService workflowService)
    {
        InitializeComponent();
        this.workflowService = workflowService;

        // The load is awaited before IsRefreshing is cleared, so the spinner stays up for the
        // whole fetch, including while an error alert is open.
        this.ChangesRefreshView.Command = new Command(async () =>
        {
            await LoadWorkflowChangeSummaries();
            this.ChangesRefreshView.IsRefreshing = false;

        });
    }

    private async Task LoadWorkflowChangeSummaries()
    {
        if (WorkflowType == null || WorkflowItemType == null)
        {
            await DisplayAlert("Workflow Changes Parameter Error", "Page is missing required parameters", "OK");
            return;
        }

        // Disabled while a load runs so the toolbar item can't start a second one; it is
        // re-enabled after both success and failure.
        this.RefreshToolbarItem.IsEnabled = false;

        // Assumes the binding context is a WorkflowChangeViewModel; any other type makes this cast
        // throw.
        WorkflowChangeViewModel viewModel = (WorkflowChangeViewModel)this.BindingContext;
        viewModel.IsLoading = true;
        try
        {
            var changes = await this.workflowService.GetChanges(this.WorkflowType, this.WorkflowItemType);
            var workflowChangeSummaries = WorkflowChangeSummary.FromChanges(changes);
            viewModel.WorkflowChangeSummaries.ReplaceRange(workflowChangeSummaries);
            viewModel.IsLoading = false;

        }
        catch(Exception ex)
        {
            viewModel.IsLoading = false;
            await DisplayAlert("Workflow Changes Load Error", "Failed to load workflow changes: " + ex.Message , "OK");
        }

        this.RefreshToolbarItem.IsEnabled = true;
    }

    private async void OnWorkflowItemTypeChanged()
    {
        await LoadWorkflowChangeSummaries();
    }

    private async void ChangesCollectionView_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Clearing SelectedItem below raises this handler again with an empty selection, and this
        // return keeps that second call from navigating.
        if (!e.CurrentSelection.Any())
        {
            return ;
        }

        var workflowChangeSummary = (WorkflowChangeSummary)e.CurrentSelection.Single();
        await Shell.Current.GoToAsync(nameof(WorkflowChangeDetailPage), animate: true, new Dictionary<string, object>
        {
            { "WorkflowChangeSummary", workflowChangeSummary }
        });

        if (sender != null)
        {
            var collectionView = (CollectionView)sender;
            // Resetting the selection lets the same item be tapped again later.
            collectionView.SelectedItem = null;
        }
    }

    private async void RefreshToolbarItem_Clicked(object? sender, EventArgs e)
    {
        await LoadWorkflowChangeSummaries();
    }
}
