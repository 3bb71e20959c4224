/*
 * Takes a workflow change summary passed as a navigation query property and, each time it is set,
 * loads its changes into the page view model's list.
 */
using Microsoft.Maui.Layouts;
using ObsaLia.Models;
using ObsaLia.ViewModels;
using Maui.BindableProperty.Generator.Core;
using System.Linq;

namespace ObsaLia.Views;

[QueryProperty(nameof(WorkflowChangeSummary), nameof(WorkflowChangeSummary))]
public partial class WorkflowChangeDetailPage : ContentPage
{
	/// <summary>
	/// The generated property calls OnWorkflowChangeSummaryChanged whenever the summary is
	/// assigned.
	/// </summary>
	[AutoBindable(OnChanged = nameof(OnWorkflowChangeSummaryChanged))]
	private readonly WorkflowChangeSummary _workflowChangeSummary;

	public WorkflowChangeDetailPage()
	{
		InitializeComponent();
	}

	private void OnWorkflowChangeSummaryChanged(WorkflowChangeSummary changeSummary)
	{
		// A null summary leaves the current list unchanged.
		if (changeSummary == null)
		{
			return;
		}
		var vm = BindingContext as WorkflowChangeDetailViewModel;
		// A summary with null Changes empties the list instead of keeping earlier entries.
		vm.WorkflowChanges.ReplaceRange(changeSummary.Changes ?? Enumerable.Empty<WorkflowChange>());
    }
}
