using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Views;
using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.Utility;
using ObsaLia.ViewModels;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Views;

[QueryProperty(nameof(BankAccountPassedIn), nameof(BankAccountPassedIn))]
public partial class ProfileBankingEditorPage : ContentPage
{
    /// <summary>
    /// Setting this through the query property runs OnBankAccountChanged, which fills the view
    /// model.
    /// </summary>
    [AutoBindable(OnChanged = nameof(OnBankAccountChanged))]
    private readonly Banking _bankAccountPassedIn;

    private EmployeeProfileService employeeProfileService;

    public ProfileBankingEditorPage(EmployeeProfileService employeeProfileService)
    {
        this.employeeProfileService = employeeProfileService;
        InitializeComponent();
        NavigatedTo += ProfileBankingEditorPage_NavigatedTo;
    }

    private async Task SubmitEmployeeBankingUpdate()
    {
        var viewModel = (BankAccountEditorViewModel)BindingContext;
        if (viewModel.CurrentBankAccount == null)
        {
            return; // early exit
        }

        // Any message from Validate stops the submit before the loading popup opens.
        List<string> validationMessages = viewModel.CurrentBankAccount.Validate();
        if (validationMessages.Any()) // Check if there are any messages indicating validation failure.
        {
            await DisplayAlert("Validation Failed", string.Join("\n", validationMessages), "OK");
            return; // exit if validation fails
        }

        await SendEmployeeBankingUpdate(viewModel.CurrentBankAccount);
    }

    /// <summary>
    /// Sends the update under the loading popup, shows the result and goes back; Delete sends one
    /// too.
    /// </summary>
    private async Task SendEmployeeBankingUpdate(Banking bankAccount)
    {
        var popup = Common.GetLoadingPopup();
        this.ShowPopup(popup);

        try
        {
            // 1. Call the update method
            string response = await employeeProfileService.UpdateEmployeeBanking(bankAccount);
            popup.Close();

             // 2. Handle the response
             if (!string.IsNullOrEmpty(response))
            {
                await DisplayAlert("Update Succeeded", response, "OK");
            }

            // 3. Invalidate the service (for the next trip back to the banking page)
            employeeProfileService.Invalidate();

            // 3. Pop the current page
            await Shell.Current.GoToAsync("..");

        }
        catch (Exception ex)
        {
            // 4. Handle errors
            popup.Close();
            await DisplayAlert("Update Error", ex.Message, "OK");
        }
    }



    void OnBankAccountChanged(Banking bankAccount)
    {
        if (bankAccount == null)
        {
            return; // early exit
        }
        // The view model edits a shallow copy, so typing changes the copy and the passed-in
        // account stays as it was until a submit succeeds.
        var bankAccountCopy = bankAccount.ShallowCopy();
        // Null fields of the copy get defaults before binding so the TwoWay fields and switch
        // never see null; a new account starts as checking with a zero allocation.
        bankAccountCopy.AccountNumber ??= "";
        bankAccountCopy.RoutingNumber ??= "";
        bankAccountCopy.IsCheckingAccount ??= true;
        bankAccountCopy.AllocationAmount ??= 0;

        var viewModel = (BankAccountEditorViewModel)BindingContext;
        viewModel.CurrentBankAccount = bankAccountCopy;
        // Delete is enabled only for an account that already exists.
        DeleteToolbarItem.IsEnabled = bankAccountCopy.Exists;
    }

    private void ProfileBankingEditorPage_NavigatedTo(object sender, NavigatedToEventArgs e)
    {

    }

    private async void ToolbarItem_Clicked(object sender, EventArgs e)
    {
        await SubmitEmployeeBankingUpdate();
    }

    private async void DeleteToolbarItem_Clicked(object sender, EventArgs e)
    {
        var bankAccount = ((BankAccountEditorViewModel)BindingContext).CurrentBankAccount;
        // The account's id with no account number asks for the account's removal.
        if (await DisplayAlert("Delete Bank Account", "Ask for this bank account to be removed?", "Delete", "Cancel"))
        {
            await SendEmployeeBankingUpdate(new Banking { Id = bankAccount.Id, IsCheckingAccount = bankAccount.IsCheckingAccount });
        }
    }
}
