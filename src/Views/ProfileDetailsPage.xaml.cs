using CommunityToolkit.Maui.Alerts;
using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.Utility;
using ObsaLia.ViewModels;

namespace ObsaLia.Views;

public partial class ProfileDetailsPage : ContentPage
{
	private readonly AuthenticationService authenticationService;
	private readonly EmployeeProfileService employeeProfileService;
	private readonly EmployeeImageService employeeImageService;

	public ProfileDetailsPage(AuthenticationService authenticationService, EmployeeProfileService employeeProfileService, EmployeeImageService employeeImageService)
	{
		this.authenticationService = authenticationService;
		this.employeeProfileService = employeeProfileService;
		this.employeeImageService = employeeImageService;
		InitializeComponent();

		// BindingContext is created by the XAML, so this cast is only valid after
		// InitializeComponent has run above.
		ProfileDetailsViewModel viewModel = (ProfileDetailsViewModel)BindingContext;

		ProfileDetailCollectionView.IsGrouped = true;
		ProfileDetailCollectionView.ItemsSource = viewModel.DetailGroups;

		// set the refresh view action (no xml support)
		PersonalDetailsRefreshView.Command = new Command(async () =>
		{
			// IsRefreshing is cleared only after the load finishes, so the pull spinner covers the
			// whole reload.
			await LoadPersonalDetails(true);
			PersonalDetailsRefreshView.IsRefreshing = false;
		});        

        // load the details on navigating to this page
        NavigatedTo += ProfileDetailsPage_NavigatedTo;
    }

   private async Task LoadPersonalDetails(bool reload)
    {        
        // page stack
        var pageStack = Navigation.NavigationStack;
        // Both toolbar items are disabled for the whole load so a refresh or edit cannot start
        // while data is half loaded.
        RefreshPersonalDetailsToolbarItem.IsEnabled = false;
        EditPersonalDetailsToolbarItem.IsEnabled = false;
        ProfileDetailsViewModel viewModel = (ProfileDetailsViewModel)this.BindingContext;
        viewModel.IsLoading = true;

        // hide the tab bar on the master page to inhance animation smoothness...
        // but dont hide if there are childern pages to this master page (like changes page)
        if (pageStack.Count == 1)
        {
            // Only a page count of 1 hides the tab bar; with child pages pushed, the bar belongs
            // to them and is left alone.
            Shell.SetTabBarIsVisible(this, false);
        }

        // load profile details
        try
        {
            // Without reload, data already loaded by the service is reused, so returning to the
            // page does not fetch again.
            if (!employeeProfileService.IsLoaded || reload)
            {
                await employeeProfileService.Load();
            }
        }
        catch (Exception ex)
        {
            // Refresh, the tab bar and the loading flag are restored so a refresh can recover; Edit
            // stays disabled until a load succeeds.
            await DisplayAlert("Profile Load Error", ex.Message, "OK");
            RefreshPersonalDetailsToolbarItem.IsEnabled = true;
            viewModel.IsLoading = false;
            if (pageStack.Count == 1)
            {
                Shell.SetTabBarIsVisible(this, true);
            }
            return;
        }
        
        // get details from service
        ProfileDetails? personalDetails = await employeeProfileService.GetPersonalDetails();

        // load view models
        viewModel.LoadProfileDetails(personalDetails);

        // attempt to get and load user image
        try
        {
            // The reload flag is passed on so a forced refresh also refetches the photo; a null
            // path keeps the current image.
            string? imageFilePath = await employeeImageService.LoadImageToFile(reload);
            if (imageFilePath != null)
            {                                
                // Image errors are swallowed so a missing photo never blocks the rest of the
                // details.
                UserImage.Source = ImageSource.FromFile(imageFilePath);
            }
        }
        catch
        {
            // fail silently
        }

        // change count
        int? changeCount = employeeProfileService.GetPersonalDetailsChangeCount();
        // Null or zero changes clears the message, which hides the khaki banner through the
        // not-null-or-empty converter; e.g. 3 gives "3 Changes Pending Review".
        viewModel.WarningMessage = (changeCount != null && changeCount.Value > 0) ? $"{changeCount} Changes Pending Review" : null;

        // unhide tab bar after loading    
        if (pageStack.Count == 1)
        {
            Shell.SetTabBarIsVisible(this, true);
        }

        // disable edit button if session token is terminated
        var sessionResponse = authenticationService.sessionResponse;
        // Edit stays enabled only with a live session, not terminated, and only when the service
        // allows modifications; any of the three failing leaves it disabled.
        EditPersonalDetailsToolbarItem.IsEnabled = sessionResponse != null && !sessionResponse.isTerminated && employeeProfileService.CanSubmitModifications();
        RefreshPersonalDetailsToolbarItem.IsEnabled = true;
        viewModel.IsLoading = false;
    }

    /// <summary>
    /// Runs on every arrival, including coming back from the editor or photo page, but uses cached
    /// data.
    /// </summary>
    private async void ProfileDetailsPage_NavigatedTo(object? sender, NavigatedToEventArgs e)
    {
        // reload when navigating back
        await LoadPersonalDetails(false);
    }

    private async void EditToolbarItem_Clicked(object? sender, EventArgs e)
	{
		// don't navigate if details are null
		ProfileDetailsViewModel viewModel = (ProfileDetailsViewModel)this.BindingContext;
		// Edit is ignored until details have loaded, since the editor needs them passed in.
		if (viewModel.ProfileDetails == null)
			return;

        // navigate to editor page with details
        await Shell.Current.GoToAsync($"/{nameof(ProfileDetailsEditorPage)}", new Dictionary<string, object>
        {
            { "PersonalDetailsPassedIn", viewModel.ProfileDetails! }
        });
    }

    private async void PhotoButton_Clicked(object? sender, EventArgs e)
    {
        // only move to next page if settings allow
        if (employeeProfileService.CanSubmitModifications())
        {
            await Shell.Current.GoToAsync($"/{nameof(ProfileDetailsPhotoPage)}", new Dictionary<string, object>
            {
            });
        }
    }

    private async void CollectionView_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // get selected detail
        if (e.CurrentSelection.Count == 0)
            return;
        ProfileDetailsViewModel.Detail? detail = (ProfileDetailsViewModel.Detail?)e.CurrentSelection[0];
        // Blank values offer no actions; the selection is still cleared so the same row can be
        // tapped again.
        if (detail == null || string.IsNullOrWhiteSpace(detail.Value))
        {
            if (sender != null)
                ((CollectionView)sender).SelectedItem = null; // reset the selection
            return;
        }

        // build action selection strings
        List<string> actionStrings = new();
        const string copyValueActionDescription = "Copy to Clipboard";
        const string sendEmailActionDescription = "Send Email to Address";
        const string callNumberActionDescription = "Call Phone Number";
        const string textNumberActionDescription = "Text Phone Number";
        const string cancelActionDescription = "CANCEL";
        // Email rows add an email action and phone rows add call and text; every row can copy.
        List<string>? detailActions = detail.Type switch
        {
            ProfileDetailsViewModel.DetailType.Email => new List<string>() { sendEmailActionDescription },
            ProfileDetailsViewModel.DetailType.Phone => new List<string>() { callNumberActionDescription, textNumberActionDescription },
            _ => null
        };
        if (detailActions != null)
        {
            actionStrings.AddRange(detailActions);
        }
        actionStrings.Add(copyValueActionDescription);

        // get the action string
        string? actionString = await DisplayActionSheet("Select Action", cancelActionDescription, null, actionStrings.ToArray());
        try
        {
            // copy address to clipboard
            if (actionString == copyValueActionDescription)
            {
                await Clipboard.Default.SetTextAsync(detail.Value);
                await Toast.Make($"Copied {detail.Title} to clipboard").Show();
            }        
            else if (actionString == sendEmailActionDescription) // send email
            {
                EmailMessage emailMessage = new()
                {
                    To = new List<string>() { detail.Value }
                };
                await Email.Default.ComposeAsync(emailMessage);
            }
            else if (actionString == callNumberActionDescription) // call phone number
            {
                if (PhoneDialer.Default.IsSupported)
                    PhoneDialer.Default.Open(detail.Value);
                else
                    await DisplayAlert("Phone Not Supported", "Cannot access the dialer", "OK");                
            }
            else if (actionString == textNumberActionDescription) // send text to number
            {
                if (Sms.Default.IsComposeSupported)
                {
                    SmsMessage message = new("", new[] { detail.Value });
                    await Sms.Default.ComposeAsync(message);
                }
                else
                    await DisplayAlert("SMS Not Supported", "Cannot access the SMS application", "OK");
            }
            else if (!string.IsNullOrWhiteSpace(actionString) && actionString != cancelActionDescription)
            {
                await DisplayAlert("Unsupported Action", $"Action \"{actionString}\" is not supported", "OK");
            }
        }
        catch
        {
            // Any failure from the clipboard, email, dialer or SMS call is reported with one
            // generic alert.
            await DisplayAlert("Action Failed", "Failed to perform action", "OK");
        }        

        // reset the selection
        if (sender != null)
            ((CollectionView)sender).SelectedItem = null;
    }

    /// <summary>
    /// These keys and values are read by the change page to pick which workflow items to list.
    /// </summary>
    private async void ViewChangesGrid_Tapped(object sender, TappedEventArgs e)
    {
        // navigate to change page, pass in change type
        await Shell.Current.GoToAsync(nameof(WorkflowChangePage), true, new Dictionary<string, object>
            {
                { "WorkflowType", "EMPLOYEE_UPDATE" },
                { "WorkflowItemType", "ChangeEmployee" },
            });
    }

    private async void RefreshToolbarItem_Clicked(object? sender, EventArgs e)
    {
        // reload data
        await LoadPersonalDetails(true);
    }

    protected override bool OnBackButtonPressed()
    {
        // if there are child pages on the stack, do nothing...
        bool hasChildPages = Navigation.NavigationStack.Count > 1;
        // Returning false lets the platform pop the child page as usual.
        if (hasChildPages)
            return false;

        // setting does not have child pages, navigate to home group...
        Dispatcher.Dispatch(async () =>
            await Shell.Current.GoToAsync("//HomeGroup"));

        // since navigation to home is called, there is not needed to let android do anything (like exiting the app directly)...
        return true;
    }
}
