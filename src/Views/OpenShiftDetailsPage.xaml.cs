/*
 * Shows one open shift and its bidders, fetched by the shift-swap id that Shell navigation passes
 * in as a query value. Arriving at the page and tapping refresh both run the same loader, which
 * fills the OpenShiftDetailsViewModel set as BindingContext and keeps refresh disabled until
 * loading finishes. Picking a bidder asks for confirmation, approves that bid through the service,
 * then reloads.
 */
using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.ViewModels;

namespace ObsaLia.Views;

[QueryProperty(nameof(ShiftSwapId), nameof(ShiftSwapId))]
public partial class OpenShiftDetailsPage : ContentPage
{
    private readonly OpenShiftsService openShiftsService;

    public long ShiftSwapId
    {
        get => (long)GetValue(ShiftSwapIdProperty);
        set => SetValue(ShiftSwapIdProperty, value);
    }

    /// <summary>
    /// The default is 0L, so the id reads 0 until a query value is applied.
    /// </summary>
    public static readonly BindableProperty ShiftSwapIdProperty =
        BindableProperty.Create(nameof(ShiftSwapId), typeof(long), typeof(OpenShiftDetailsPage), 0L, defaultBindingMode: BindingMode.OneWay);

    public OpenShiftDetailsPage(OpenShiftsService openShiftsService)
    {
        this.openShiftsService = openShiftsService;
        InitializeComponent();
        NavigatedTo += OpenShiftDetailsPage_NavigatedTo;
    }

    /// <summary>
    /// The BindingContext must already be an OpenShiftDetailsViewModel; the cast sits outside the
    /// try, so any other context throws here.
    /// </summary>
    private async Task LoadOpenShiftAndBidders()
    {
        RefreshToolbarItem.IsEnabled = false;

        var viewModel = (OpenShiftDetailsViewModel)BindingContext;
        viewModel.IsLoading = true;

        try
        {
            (OpenShift shift, List<OpenShiftBidder> bidders) = await this.openShiftsService.GetOpenShiftAndBidders(ShiftSwapId);

            viewModel.OpenShift = shift;
            viewModel.Bidders.ReplaceRange(bidders);
            viewModel.IsLoading = false;
        } catch (Exception ex)
        {
            // On failure the shift and bidders are cleared, so data from an earlier load is not
            // left on screen.
            viewModel.OpenShift = null;
            viewModel.Bidders.Clear();
            viewModel.IsLoading = false;
            await DisplayAlert("Load Error", "Failed to load shift: " + ex.Message, "OK");
        }

        RefreshToolbarItem.IsEnabled = true;
    }

    private async void OpenShiftDetailsPage_NavigatedTo(object? sender, NavigatedToEventArgs e)
    {
        await LoadOpenShiftAndBidders();
    }

    private async void CollectionView_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Setting SelectedItem to null at the end raises this handler again with an empty
        // selection, and this return ends that second call.
        if (!e.CurrentSelection.Any())
        {
            return;
        }

        var selectedOpenShiftBidder = (OpenShiftBidder)e.CurrentSelection.Single();

        var viewModel = (OpenShiftDetailsViewModel)BindingContext;
        if (viewModel is null || viewModel.OpenShift is null)
        {
            await DisplayAlert("Assignment Error", $"Could not find shift swap in context", "OK");
            return;
        }

        var selectedOpenShift = viewModel.OpenShift;
        // This writes the navigated id onto the view model's own shift object before it is sent
        // for approval.
        selectedOpenShift.Id = ShiftSwapId;

        var shouldAssign = await DisplayAlert("Assign Shift", $"Are you sure you want to assign this {selectedOpenShift.Shift} shift to {selectedOpenShiftBidder.Name}?", "YES", "NO");
        if (shouldAssign)
        {
            try
            {
                await openShiftsService.ApproveOpenShiftBid(selectedOpenShift, selectedOpenShiftBidder);
                // Reloading shows the shift and bidder list as they stand after the approval.
                await LoadOpenShiftAndBidders();
            } catch (Exception ex)
            {
                await DisplayAlert("Assignment Error", $"Error occurred while assigning shift: {ex.Message}", "OK");
            }
        }

        // Unselect the selected item
        if (sender is CollectionView collectionView)
        {
            // The selection is cleared whether the user chose YES or NO or the approval failed, so
            // the same bidder can be tapped again.
            collectionView.SelectedItem = null;
        }
    }

    private async void RefreshToolbarItem_Clicked(object sender, EventArgs e)
    {
        await LoadOpenShiftAndBidders();
    }
}
