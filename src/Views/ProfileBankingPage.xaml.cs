/*
 * Shows an employee's bank accounts on a Shell page and reloads them from the profile service when
 * the page is navigated to, pulled to refresh, or the refresh toolbar item is clicked. Each reload
 * goes through LoadBankAccounts. It disables refresh and hides the tab bar while loading, fills
 * the bound view model, sets a pending-changes warning and decides whether adding accounts is
 * allowed. Tapping a row or the add item opens the editor page with a Banking object, and tapping
 * the changes grid opens the workflow change page.
 */
using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.Utility;
using ObsaLia.ViewModels;


namespace ObsaLia.Views;

public partial class ProfileBankingPage : ContentPage
{
    private readonly AuthenticationService authenticationService;
    private readonly EmployeeProfileService employeeProfileService;

    public ProfileBankingPage(AuthenticationService authenticationService, EmployeeProfileService employeeProfileService)
    {
        this.authenticationService = authenticationService;
        this.employeeProfileService = employeeProfileService;

        InitializeComponent();

        // The refresh spinner is cleared only after the reload finishes, so it stays visible for
        // the whole load.
        BankAccountsRefreshView.Command = new Command(async () =>
        {
            await LoadBankAccounts(reload: true);

            BankAccountsRefreshView.IsRefreshing = false;
        });

        this.NavigatedTo += ProfileBankingPage_NavigatedTo;

    }

    private async Task LoadBankAccounts(bool reload)
    {
        RefreshToolbarItem.IsEnabled = false;

        Shell.SetTabBarIsVisible(this, false);

        try
        {
            // Without reload, an already loaded profile is reused; every caller on this page
            // passes true, so each call reloads.
            if (!employeeProfileService.IsLoaded || reload)
            {
                await employeeProfileService.Load();
            }
        }
        catch(Exception ex)
        {
            // On failure the controls are re-enabled here before returning, because the normal
            // re-enable steps further down are skipped.
            await DisplayAlert("Bank Accounts Load Error", ex.Message, "OK");
            RefreshToolbarItem.IsEnabled = true;
            Shell.SetTabBarIsVisible(this, true);
            return;
        }

        var viewModel = BindingContext as BankAccountsViewModel;

        var bankAccounts = await employeeProfileService.GetBankAccounts();

        viewModel.BankAccounts.ReplaceRange(bankAccounts);

        bool hasControlledAccount = bankAccounts.Where(ba => ba.ControlledExternally).Any();

        int? changeCount = employeeProfileService.GetBankAccountsChangeCount();

        // Example: a count of 3 gives "3 Changes Pending Review"; a null or 0 count clears the
        // warning.
        viewModel.WarningMessage = changeCount.HasValue && changeCount.Value > 0 ? $"{changeCount} Changes Pending Review" : null;

        Shell.SetTabBarIsVisible(this, true);

        RefreshToolbarItem.IsEnabled = true;

        var sessionResponse = authenticationService.sessionResponse;

        // Adding is allowed only when a session exists and is not terminated, the service allows
        // modifications, and no account is controlled externally.
        AddToolbarItem.IsEnabled = (sessionResponse is null || sessionResponse.isTerminated == true) == false && employeeProfileService.CanSubmitModifications() && hasControlledAccount == false;
    }

    private async void ProfileBankingPage_NavigatedTo(object sender, NavigatedToEventArgs e)
    {
        await LoadBankAccounts(reload: true);
    }

    private async void ToolbarItem_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync($"ProfileBankingEditorPage", new Dictionary<string, object>
        {
            { "BankAccountPassedIn", new Banking() }
        });
    }

    private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var viewModel = BindingContext as BankAccountsViewModel;

        var bankAccounts = viewModel.BankAccounts;

        bool hasControlledAccount = bankAccounts.Where(ba => ba.ControlledExternally).Any();

        // Uses the same checks as adding, minus the session test; otherwise the selection is
        // simply cleared.
        if (e.CurrentSelection.Count > 0 && employeeProfileService.CanSubmitModifications() && hasControlledAccount == false)
        {
            var bankingItem = (Banking)e.CurrentSelection[0];
            await Shell.Current.GoToAsync($"ProfileBankingEditorPage", new Dictionary<string, object>
            {
                { "BankAccountPassedIn", bankingItem }
            });
        }

        // Clearing the selection lets the same row be tapped again and raise another selection
        // change.
        if (sender is not null)
            ((CollectionView)sender).SelectedItem = null;
    }

    private async void ViewChangesGrid_Tapped(object sender, TappedEventArgs e)
    {
        await Shell.Current.GoToAsync("WorkflowChangePage", true, new Dictionary<string, object>
        {
            { "WorkflowType", "EMPLOYEE_UPDATE" },
            { "WorkflowItemType", "ChangeEmployeeBanking" },
        });
    }

    private async void RefreshToolbarItem_Clicked(object sender, EventArgs e)
    {
        await LoadBankAccounts(reload: true);
    }

    protected override bool OnBackButtonPressed()
    {
        // At the root of the navigation stack, back goes to the home route instead of leaving, and
        // returning true consumes the press. The navigation is dispatched because this override
        // must return synchronously.
        if (this.Navigation.NavigationStack.Count <= 1)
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
