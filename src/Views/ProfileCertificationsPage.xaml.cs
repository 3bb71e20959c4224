/*
 * Shows the employee's certifications from EmployeeProfileService and opens the editor or the
 * change-review page from them. Navigating to the page loads the data, using the cached profile if
 * it is already loaded; pull-to-refresh and the refresh toolbar item force a reload. While a load
 * runs, the tab bar is hidden and the refresh item is disabled, and both are restored on success
 * or error. The Add item and item taps reach the editor only when the service allows
 * modifications.
 */
using CommunityToolkit.Maui;
using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.ViewModels;
using Microsoft.Maui.Controls;

namespace ObsaLia.Views;

public partial class ProfileCertificationsPage : ContentPage
{

	readonly AuthenticationService authenticationService;
	readonly EmployeeProfileService employeeProfileService;
	public ProfileCertificationsPage(AuthenticationService authenticationService, EmployeeProfileService employeeProfileService)
	{
		this.authenticationService = authenticationService;
		this.employeeProfileService = employeeProfileService;

		InitializeComponent();

		// The command clears IsRefreshing itself after the forced reload; without that the
		// pull-to-refresh spinner would keep showing.
		CertificationsRefreshView.Command = new Command(async () =>
		{
			await LoadCertifications(reload: true);
			CertificationsRefreshView.IsRefreshing = false;
		});

		NavigatedTo += ProfileCertificationsPage_NavigatedTo;
	}

	/// <summary>
	/// BindingContext must be a CertificationsViewModel, since the cast below assumes it. A load
	/// error shows an alert and returns before the view model is touched.
	/// </summary>
	public async Task LoadCertifications(bool reload)
	{
        RefreshToolbarItem.IsEnabled = false;

        Shell.SetTabBarIsVisible(this, false);

        try
		{
			if(!employeeProfileService.IsLoaded || reload)
			{
				await employeeProfileService.Load();
			}
		}
		catch (Exception ex)
		{
			await DisplayAlert("Certifications Load Error", ex.Message, "OK");
            RefreshToolbarItem.IsEnabled = true;
            Shell.SetTabBarIsVisible(this, true);

            return;
		}

		var viewModel = (CertificationsViewModel)BindingContext;
		List<Certification> certifications = await employeeProfileService.GetCertifications();
		viewModel.Certifications.ReplaceRange(certifications);

		var changeCount = employeeProfileService.GetCertificationsChangeCount();
		// A null or zero count clears the warning; a count of 3 gives "3 Changes Pending Review".
		viewModel.WarningMessage = changeCount != null && changeCount > 0 ?
			$"{changeCount} Changes Pending Review" :
			null;

		Shell.SetTabBarIsVisible(this, true);

		RefreshToolbarItem.IsEnabled = true;

		var currentSession = authenticationService.sessionResponse;
		// Add is enabled only with a session that exists and is not terminated, and only when the
		// service permits modifications.
		AddToolbarItem.IsEnabled = currentSession != null && !currentSession.isTerminated && employeeProfileService.CanSubmitModifications();
	}

	private async void ProfileCertificationsPage_NavigatedTo(object? sender, NavigatedToEventArgs e)
	{
		await LoadCertifications(reload: false);
	}

	async void ToolbarItem_Clicked(object sender, EventArgs e)
	{
		// A new, empty Certification goes under the same key that the selection path uses for an
		// existing one.
		await Shell.Current.GoToAsync($"ProfileCertificationsEditorPage", new Dictionary<string, object>() { { "CertificationPassedIn", new Certification() } });
	}


	private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (e.CurrentSelection.Count > 0 && employeeProfileService.CanSubmitModifications())
		{
			var certification = (Certification)e.CurrentSelection[0];
			await Shell.Current.GoToAsync($"ProfileCertificationsEditorPage", new Dictionary<string, object>() { { "CertificationPassedIn", certification } });
		}

		// Clearing the selection lets the same item be tapped again; the SelectionChanged event
		// this raises has an empty selection, so the Count check skips it.
		if (sender != null)
		((CollectionView)sender).SelectedItem = null;
	}

    private async void ViewChangesButton_Tapped(object sender, TappedEventArgs e)
    {
        await Shell.Current.GoToAsync($"WorkflowChangePage", true, new Dictionary<string, object>() { { "WorkflowType", "EMPLOYEE_UPDATE"}, { "WorkflowItemType", "ChangeEmployeeCertification" } });

    }

    private async void RefreshToolbarItem_Clicked(object sender, EventArgs e)
    {
        await LoadCertifications(reload: true);
    }
    protected override bool OnBackButtonPressed()
    {
        // Returning false lets default back handling pop the stack. At the root, the handler
        // navigates to //HomeGroup through the dispatcher and returns true to consume the press.
        if (Navigation.NavigationStack.Count > 1)
        {
            return false;
        }
        Dispatcher.Dispatch(async () => await Shell.Current.GoToAsync("//HomeGroup"));
        return true;
    }
}
