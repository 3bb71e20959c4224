/*
 * Shows the employee's emergency contacts and sends taps on them to the editor page or the
 * workflow-changes page. Navigation, pull-to-refresh and the refresh toolbar button all load
 * through LoadEmergencyContacts. That method reloads the profile service when it is not loaded or
 * a reload is forced, then fills the bound view model's list, pending-change warning and
 * add-button state. The BindingContext must be an EmergencyContactsViewModel, or the cast during
 * loading throws.
 */
using CommunityToolkit.Maui.Behaviors;
using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.ViewModels;

namespace ObsaLia.Views;

public partial class ProfileEmergencyContactPage : ContentPage
{
    readonly AuthenticationService authenticationService;
    readonly EmployeeProfileService employeeProfileService;

    public ProfileEmergencyContactPage
        (AuthenticationService authenticationService,
         EmployeeProfileService employeeProfileService)
    {
        this.authenticationService = authenticationService;
        this.employeeProfileService = employeeProfileService;

        InitializeComponent();

        // Forces a reload, then clears IsRefreshing so the pull-to-refresh spinner stops after
        // loading finishes.
        EmergencyContactsRefreshView.Command = new Command(async() =>
        {
            await LoadEmergencyContacts(true);
            EmergencyContactsRefreshView.IsRefreshing = false;
        });

        NavigatedTo += ProfileEmergencyContactPage_NavigatedTo;

    }

    /// <summary>
    /// With reload false, data the service already holds is reused, so plain navigation back to the
    /// page skips a service load.
    /// </summary>
    private async Task LoadEmergencyContacts(Boolean reload)
    {
        // The refresh button is disabled and the tab bar hidden while loading; both the failure
        // path and the success path restore them.
        RefreshToolbarItem.IsEnabled = false;
        Shell.SetTabBarIsVisible(this, false);

        try
        {
            if (!employeeProfileService.IsLoaded || reload)
            {
                await employeeProfileService.Load();
            }
        }
        catch (Exception ex)
        {
            // On failure the method returns before touching the view model, so the list keeps
            // whatever it showed before.
            await DisplayAlert("Emergency Contacts Load Error", ex.Message, "OK");
            RefreshToolbarItem.IsEnabled = true;
            Shell.SetTabBarIsVisible(this, true);
            return;
        }

        var viewModel = (EmergencyContactsViewModel) BindingContext;

        var emergencyContacts = await employeeProfileService.GetEmergencyContacts();

        viewModel.EmergencyContacts.ReplaceRange(emergencyContacts);
        var changeCount = employeeProfileService.GetEmergencyContactsChangeCount();
        // A count of 3 gives "3 Changes Pending Review"; a null or 0 count clears the warning.
        viewModel.WarningMessage = (changeCount != null && changeCount > 0) ? $"{changeCount} Changes Pending Review" : null;
        Shell.SetTabBarIsVisible(this, true);
        RefreshToolbarItem.IsEnabled = true;
        var sessionResponse = authenticationService.sessionResponse;
        // Adding needs a live session that is not terminated and the service's permission to
        // submit changes.
        AddToolbarItem.IsEnabled = sessionResponse != null && !sessionResponse.isTerminated && employeeProfileService.CanSubmitModifications();

    }

    private async void ProfileEmergencyContactPage_NavigatedTo(object? sender, NavigatedToEventArgs e)
    {
       await LoadEmergencyContacts(false);
    }

    private async void ToolbarItem_Clicked(object sender, EventArgs e)
    {
        var parameters = new Dictionary<string, Object>
        {
            { "EmergencyContactPassedIn", new EmergencyContact() },
        };
        await Shell.Current.GoToAsync("ProfileEmergencyContactEditorPage", parameters);
    }

    private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Without permission to submit changes, a tap only clears the selection and opens nothing.
        if (e.CurrentSelection.Count > 0 && employeeProfileService.CanSubmitModifications())
        {
            var emergencyContact = (EmergencyContact)e.CurrentSelection[0];
            var parameters = new Dictionary<string, Object>
            {
                { "EmergencyContactPassedIn", emergencyContact },
            };
            await Shell.Current.GoToAsync("ProfileEmergencyContactEditorPage", parameters);
        }
        // Clearing the selection lets the same contact be tapped again; the resulting
        // empty-selection event is ignored by the count check above.
        if (sender != null) ((CollectionView) sender).SelectedItem = null;
    }

    private async void ViewChangesGrid_Tapped(object sender, TappedEventArgs e)
    {
        var parameters = new Dictionary<string, Object>
        {
            { "WorkflowType", "EMPLOYEE_UPDATE" },
            { "WorkflowItemType", "ChangeEmployeeEmergencyContact" },
        };
        await Shell.Current.GoToAsync(nameof(WorkflowChangePage), true, parameters);
    }

    private async void RefreshToolbarItem_Clicked(object sender, EventArgs e)
    {
        await LoadEmergencyContacts(true);
    }

    protected override bool OnBackButtonPressed()
    {
        // Deeper stacks use the default back behaviour; at the root, the page routes to HomeGroup
        // and returns true to suppress the default handling.
        if (this.Navigation.NavigationStack.Count > 1)
        {
            return false;
        }
        Dispatcher.Dispatch(async () =>
        {
            await Shell.Current.GoToAsync("//HomeGroup");
        });

       return true;
    }
}
