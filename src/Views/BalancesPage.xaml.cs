/*
 * Lists balance summaries from the benefits service; navigation and the toolbar button only set
 * the RefreshView refreshing, which runs its command to load the data.
 */
using ObsaLia.Models;
using ObsaLia.Services;

namespace ObsaLia.Views;

public partial class BalancesPage : ContentPage
{
	readonly BenefitsService _balancesService;

	public BalancesViewModel DefaultViewModel { get; } = new();

	public BalancesPage(BenefitsService balancesService)
	{
        _balancesService = balancesService;

        InitializeComponent();

		// Every refresh ends here, and IsRefreshing must be reset afterwards or the spinner stays
		// on.
		RefreshView.Command = new Command(async () =>
		{
			await LoadBalances();

			RefreshView.IsRefreshing = false;
		});

		NavigatedTo += BalancesPage_NavigatedTo;
	}

	public async Task LoadBalances()
	{
        // Blocks toolbar-started refreshes while a load is running.
        RefreshToolbarItem.IsEnabled = false;

        DefaultViewModel.IsLoading = true;

        try
		{
			List<BalanceSummary> balanceSummaries = await _balancesService.GetBalanceSummaries();

			DefaultViewModel.BalanceSummaries.ReplaceRange(balanceSummaries);
		}
		catch (Exception ex)
		{
			// On failure the list is emptied instead of keeping stale balances.
			DefaultViewModel.BalanceSummaries.Clear();

			await DisplayAlert("Balance Summaries Load Error", ex.Message, "OK");
		}

		DefaultViewModel.IsLoading = false;

		RefreshToolbarItem.IsEnabled = true;
    }

    private void BalancesPage_NavigatedTo(object? sender, NavigatedToEventArgs e)
    {
		RefreshView.IsRefreshing = true;
    }

    private void RefreshToolbarItem_Clicked(object sender, EventArgs e)
    {
		RefreshView.IsRefreshing = true;
    }

    private void BalanceSummariesCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
		// Clearing the selection keeps rows unhighlighted and lets the same row be tapped again.
		if (sender is CollectionView collectionView)
			collectionView.SelectedItem = null;
    }
}
