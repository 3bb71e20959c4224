/*
 * Lists pay stubs fetched through PayStubService and opens a selected stub in a PDF viewer page.
 * LoadPayStubs is the shared load path used on navigation, pull-to-refresh and the toolbar button:
 * it replaces the view model's PayStubs, sets its IsLoading flag and disables the refresh button
 * while running. Selecting a stub fetches its document behind a loading popup, then navigates with
 * a file title and the data.
 */
using CommunityToolkit.Maui.Views;
using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.Utility;

namespace ObsaLia.Views;

public partial class PayStubPage : ContentPage
{
    private readonly PayStubService payStubService;
    
    public PayStubPage(PayStubService payStubService)
    {
        this.payStubService = payStubService;
        InitializeComponent();
        PayStubsRefreshView.Command = new Command(async () =>
        {
            await LoadPayStubs();
            // LoadPayStubs catches its own errors, so the spinner is cleared here whether or not
            // loading succeeded.
            PayStubsRefreshView.IsRefreshing = false;
        });
        NavigatedTo += PayStubPage_NavigatedTo;
    }
    
    public async Task LoadPayStubs()
    {
        RefreshToolbarItem.IsEnabled = false;
        // The BindingContext must already be a PayStubViewModel, or this cast throws.
        var viewModel = (ViewModels.PayStubViewModel)BindingContext;
        viewModel.IsLoading = true;
        try
        {
            var stubs = await payStubService.GetPayStubs();
            viewModel.PayStubs.ReplaceRange(stubs);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Pay Stub Load Error", $"Error occurred while loading pay stubs: {ex.Message}", "OK");
        }
        // Placed after the catch so the flag and button are restored on failure too.
        viewModel.IsLoading = false;
        RefreshToolbarItem.IsEnabled = true;
    }

    private async void PayStubPage_NavigatedTo(object? sender, NavigatedToEventArgs e)
    {
        await LoadPayStubs();
    }

    private async void CollectionView_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Clearing SelectedItem below raises this event again with an empty selection, which this
        // check ignores.
        if (e.CurrentSelection.Count == 0)
        {
            return;
        }
        var popup = Common.GetLoadingPopup("Loading...", false);
        this.ShowPopup(popup);
        var payStub = (PayStub)e.CurrentSelection[0];
        try
        {
            var report = await payStubService.GetPayStub(payStub);
            popup.Close();
            // The title joins the stub's start and end dates, each formatted yyyy-MM-dd.
            var parameters = new Dictionary<string, object>() {
                {
                    "DocumentTitle",
                    $"PayStub_{payStub.StartDate:yyyy-MM-dd}_{payStub.EndDate:yyyy-MM-dd}.pdf"
                },
                {
                    "DocumentData",
                    report
                }
            };
            await Shell.Current.GoToAsync("/PdfViewerPage", parameters);
        }
        catch (Exception err)
        {
            popup.Close();
            await Task.Delay(Common.PopupCloseDelay);
            await DisplayAlert("Report Error", err.Message, "OK");
        }
        if (sender is not null)
        {
            ((CollectionView)sender).SelectedItem = null;
        }
    }

    private async void RefreshToolbarItem_Clicked(object sender, EventArgs e)
    {
        await LoadPayStubs();
    }

    protected override bool OnBackButtonPressed()
    {
        // If the navigation stack contains more than one page, allow the default behavior
        if (Navigation.NavigationStack.Count > 1)
        {
            // False lets the default back handling pop the current page.
            return false;
        }
    
        // Otherwise, navigate back to the HomePage
        Dispatcher.Dispatch(async () => await Shell.Current.GoToAsync("//HomeGroup"));
        return true;
    }
}
