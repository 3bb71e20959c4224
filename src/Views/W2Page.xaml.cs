/*
 * Shows a list of W2 records fetched from the injected service, reloading it on every navigation
 * to the page, on pull-to-refresh and from the toolbar button. Picking an item downloads its bytes
 * behind a loading popup and hands them to the PDF viewer route. Pressing back at the root of the
 * stack goes to the home group.
 */
using CommunityToolkit.Maui.Views;
using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.Utility;
using ObsaLia.ViewModels;

namespace ObsaLia.Views;

public partial class W2Page : ContentPage
{
    readonly W2Service w2Service;

    public W2Page(W2Service w2Service)
	{
        this.w2Service = w2Service;

        InitializeComponent();

        // IsRefreshing is cleared only after LoadW2s finishes, so the pull spinner stays up for
        // the whole load, including any error alert.
        W2sRefreshView.Command = new Command(async () =>
        {
            await LoadW2s();
            W2sRefreshView.IsRefreshing = false;
        });

        NavigatedTo += W2Page_NavigatedTo;
    }

    public async Task LoadW2s()
    {
        //Disable refresh toolbar item
        RefreshToolbarItem.IsEnabled = false;

        //Set IsLoading to true
        W2ViewModel viewModel = (W2ViewModel)BindingContext;
        // BindingContext must already be a W2ViewModel, or this cast throws.
        viewModel.IsLoading = true;

        //LoadW2s
        try
        {
            List<W2> w2s = await w2Service.GetW2s();
            // On failure this line is skipped, so the previously shown list stays.
            viewModel.W2s.ReplaceRange(w2s);
        }
        catch (Exception ex)
        {
            // The exception is shown rather than rethrown, so the resets of IsLoading and the
            // toolbar item below still run.
            await DisplayAlert("W2 Load Error", $"Error occurred while loading W2s: {ex.Message}", "OK");
        }

        //Set IsLoading to false
        viewModel.IsLoading = false;

        //Enable refresh toolbar item
        RefreshToolbarItem.IsEnabled = true;
    }

    async void W2Page_NavigatedTo(object sender, NavigatedToEventArgs e)
    {
        //Load W2s
        await LoadW2s();
    }

    async void RefreshToolbarItem_Clicked(object sender, EventArgs e) => await LoadW2s();

    async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        //Exit on no data
        if (e.CurrentSelection.Count == 0)
        {
            // Clearing SelectedItem at the end of this handler raises the event again with an
            // empty selection, which ends here.
            return;
        }

        //Get popup
        Popup popup = Common.GetLoadingPopup("Loading...");
        this.ShowPopup(popup);

        //Get W2
		W2 w2 = (W2)e.CurrentSelection[0];

        try
        {
			//Download W2
			byte[] report = await w2Service.GetW2(w2);

            //Close popup
            popup.Close();

			//Navigate to PDF viewer
			await Shell.Current.GoToAsync("/PdfViewerPage", new Dictionary<string, object>()
			{
                {"DocumentTitle", $"W2_{w2.StartDate:yyyy-MM-dd}_{w2.EndDate:yyyy-MM-dd}.pdf" },
				{"DocumentData", report },
			});
		}
        catch (Exception ex)
        {
            //Close popup
            popup.Close();

            //Error occurred
            await DisplayAlert("Report Error", ex.Message, "OK");
        }

        //Clear selection
        if (sender != null)
        {
            ((CollectionView)sender).SelectedItem = null;
        }
    }

    protected override bool OnBackButtonPressed()
    {
        // At the root of the stack, the press is consumed by returning true. Navigation is
        // dispatched because this override must return synchronously.
        if (Navigation.NavigationStack.Count <= 1)
        {
            Dispatcher.Dispatch(async () =>
            {
                await Shell.Current.GoToAsync("//HomeGroup");
            });
            return true;
        }

        return false;
    }
}
