/*
 * Shows the user's consent messages in a pull-to-refresh list and lets them approve or deny one.
 * Navigating to the page sets IsRefreshing, which runs the refresh command; that loads messages
 * from the consent service into the view model and then clears the flag. Selecting an item opens
 * an action sheet, sends the chosen answer to the service, shows any returned message as a toast
 * and reloads the list the same way.
 */
namespace ObsaLia.Views;

using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Markup;
using ObsaLia.Models;
using ObsaLia.Services;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

/// <summary>
/// A page to allow users to view consent messages or respond to messages.
/// </summary>
public partial class ConsentPage : ContentPage
{
	private readonly ConsentService consentService;
	public ConsentViewModel DefaultViewModel { get; } = new();

	/// <summary>
	/// Creates the page using the given consent service.
	/// </summary>
	public ConsentPage(ConsentService _consentService)
	{
		consentService = _consentService;

		// Must run first so the named XAML elements exist before the template and command are
		// assigned to them.
		InitializeComponent();

		ConsentMessageCollectionView
			.ItemTemplate(new DataTemplate(GetCollectionViewItemTemplate));
        ConsentMessageRefreshView.Command = new Command(async () =>
        {
			// LoadConsentMessages catches its own errors, so the flag is cleared even after a
			// failed load.
			await LoadConsentMessages();
			ConsentMessageRefreshView.IsRefreshing = false;
        });

		NavigatedTo += ConsentPage_NavigatedTo;
	}

	/// <summary>
	/// Approved null reads as Requires Action, true as Approved and false as Denied; the Acted On
	/// line stays hidden while DateTimeGmt is null.
	/// </summary>
	private static IView GetCollectionViewItemTemplate() => new Border
	{
		Padding = 5,
		Content = new VerticalStackLayout
		{
			new Label().Bold().Bind(Label.TextProperty, nameof(ConsentMessage.Title)),
			new Label().Bind(Label.TextProperty, nameof(ConsentMessage.Message)),
			new Label().FormattedText(
				new Span
				{
					Text = "Status: "
				}.Bold(),
				new Span().Bind(
					Span.TextProperty,
					nameof(ConsentMessage.Approved),
					converter: new FuncConverter<bool?, string>(v => v.HasValue ? (v.Value ? "Approved" : "Denied") : "Requires Action"))
			),
			new Label().FormattedText(
				new Span
				{
					Text = "Acted On: "
				}.Bold(),
				new Span().Bind(
					Span.TextProperty,
					nameof(ConsentMessage.DateTimeGmt),
					stringFormat: "{0:G}")
			)
			.Bind(IsVisibleProperty,
				path: nameof(ConsentMessage.DateTimeGmt),
				converter: new FuncConverter<object?, bool>(v => v is not null)
			)
		}
	};

	async Task LoadConsentMessages()
	{
		DefaultViewModel.IsLoading = true;
		try
		{
			var result = await consentService.GetConsentMessages();
			DefaultViewModel.ConsentMessages.ReplaceRange(result);
			DefaultViewModel.IsLoading = false;
		}
		catch (Exception e)
		{
			// On failure the previous list contents are kept and only the exception message is
			// shown.
			DefaultViewModel.IsLoading = false;
			await DisplayAlert("Consent Load Error", e.Message, "OK");
		}
	}

	private void ConsentPage_NavigatedTo(object? sender, NavigatedToEventArgs e)
	{
		ConsentMessageRefreshView.IsRefreshing = true;
    }

	private async void CollectionView_SelectionChanged(object? sender, SelectionChangedEventArgs e)
	{
		// This also absorbs the second call raised when the handler itself resets SelectedItem at
		// the end.
		if (!e.CurrentSelection.Any())
			return;
		var selectedItem = (ConsentMessage)e.CurrentSelection[0];
        var approveAction = "Approve";
        var denyAction = "Deny";
        var cancelAction = "CANCEL";
        var buttons = new List<string>();
		// A pending (null) message gets both buttons, an approved one only Deny, and a denied one
		// only Approve.
		if (selectedItem.Approved is null || selectedItem.Approved.Value)
			buttons.Add(denyAction);
		if (selectedItem.Approved is null || !selectedItem.Approved.Value)
			buttons.Add(approveAction);
		var result = await DisplayActionSheet("Action on Consent", cancelAction, null, buttons.ToArray());

		async Task SubmitApproval(bool approval)
		{
			try
			{
				var alertMessage = await consentService.ConsentToMessage(selectedItem, approval);
				if (alertMessage is not null)
					await Toast.Make(alertMessage).Show();
				// Reloads through the refresh view so the spinner and the shared load path are
				// reused.
				ConsentMessageRefreshView.IsRefreshing = true;
            }
			catch (Exception e)
			{
				await DisplayAlert("Consent Submit Approval Error", e.Message, "OK");
			}
		}

        // A null result or the cancel label sends nothing.
        if (result is not null && result != cancelAction)
		{
			if (result == approveAction)
				await SubmitApproval(true);
			else if (result == denyAction)
				await SubmitApproval(false);
			else
				await DisplayAlert("Action Not Supported", $"Action {result} is not supported", "OK");
		}

		if (sender is not null)
			((CollectionView)sender).SelectedItem = null;
	}
}
