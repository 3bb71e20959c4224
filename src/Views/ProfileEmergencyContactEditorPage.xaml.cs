/*
 * Edits one emergency contact handed in as a Shell query parameter and sends it to the profile
 * service. Setting that parameter runs OnEmergencyContactChanged, which puts a shallow copy into
 * the view model and enables Delete only for an existing contact. Save validates the copy and
 * sends it, while Delete sends a contact carrying only Id and Index. Both paths go through
 * SendEmergencyContactChanges, which shows a loading popup, displays any message the service
 * returns, calls Invalidate on the service and navigates back. The view model must already be the
 * page's BindingContext, since it is cast without a check.
 */
using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.Utility;
using ObsaLia.ViewModels;
using ObsaLia.Views.Component;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Maui.Markup;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;
using CommunityToolkit.Maui.Extensions;
using Maui.BindableProperty.Generator.Core;
using System.Linq;

namespace ObsaLia.Views;

[QueryProperty(nameof(EmergencyContactPassedIn), "EmergencyContactPassedIn")]
public partial class ProfileEmergencyContactEditorPage : ContentPage
{
    [AutoBindable(OnChanged = nameof(OnEmergencyContactChanged))]
    private readonly EmergencyContact _emergencyContactPassedIn;
    private readonly EmployeeProfileService employeeProfileService;


    public ProfileEmergencyContactEditorPage(EmployeeProfileService employeeProfileService)
	{
        this.employeeProfileService = employeeProfileService;

        InitializeComponent();

        RelationshipTypePicker.ItemsSource = employeeProfileService.GetEmergencyContactRelationshipTypes();
        NavigatedTo += ProfileEmergencyContactEditorPage_NavigatedTo;
    }

    private async Task SubmitEmergencyContactChanges()
    {
        EmergencyContactEditorViewModel viewModel = (EmergencyContactEditorViewModel) BindingContext;

        // Nothing is sent before a contact has been passed in.
        if (viewModel.CurrentEmergencyContact == null) return;

        // Check if there's any validation issues with the emergency contact.
        List<string> emergencyContactValidationResults = viewModel.CurrentEmergencyContact.Validate();

        if (emergencyContactValidationResults.Any())
        {
            // Every validation message is shown, one per line, and nothing is sent.
            await DisplayAlert("Validation Failed", string.Join("\n", emergencyContactValidationResults), "OK");
            return;
        }

        // If not, submit everything.
        await SendEmergencyContactChanges(viewModel.CurrentEmergencyContact);
    }

    /// <summary>
    /// Sends the update under the loading popup, shows the result and goes back; Delete sends one
    /// too.
    /// </summary>
    private async Task SendEmergencyContactChanges(EmergencyContact emergencyContact)
    {
        Popup loadingPopup = Common.GetLoadingPopup("Loading...");
        this.ShowPopup(loadingPopup);

        try
        {
            string? updateResult = await employeeProfileService.UpdateEmployeeEmergencyContact(emergencyContact);
            // The popup is closed before any alert appears, on both the success path and the
            // exception path.
            loadingPopup.Close();

            if (updateResult != null)
            {
                // If we get a string back, it's a hard error, so let the user know before we return.
                await DisplayAlert("Update Processed", updateResult, "OK");
            }

            // Invalidate runs whether or not a message came back, but is skipped when the update
            // throws.
            employeeProfileService.Invalidate();

            // Navigates back one page, so a returned message does not keep the user on the editor.
            await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex)
        {
            loadingPopup.Close();
            await DisplayAlert("Update Error", ex.Message, "OK");
        }
    }

    private async void OnEmergencyContactChanged(EmergencyContact emergencyContact)
    {
        if (emergencyContact == null) return;

        // Null text fields become empty strings on the passed-in object itself, before copying, so
        // the copy inherits them.
        if (emergencyContact.FirstName == null) emergencyContact.FirstName = "";
        if (emergencyContact.LastName == null) emergencyContact.LastName = "";
        if (emergencyContact.PhoneNumber == null) emergencyContact.PhoneNumber = "";
        if (emergencyContact.AlternatePhoneNumber == null) emergencyContact.AlternatePhoneNumber = "";

        EmergencyContactEditorViewModel viewModel = (EmergencyContactEditorViewModel) BindingContext;

        // Edits bind to the copy, leaving the passed-in object's own fields untouched.
        EmergencyContact copyOfEmergencyContact = emergencyContact.ShallowCopy();

        // Give the new emergency contact an index, so it doesn't clobber others.
        if (!emergencyContact.Index.HasValue)
        {
            List<EmergencyContact> contacts = await employeeProfileService.GetEmergencyContacts();
            // A contact without an index gets the current count, e.g. with three stored contacts
            // its index becomes 3.
            copyOfEmergencyContact.Index = contacts.Count;
        }

        viewModel.CurrentEmergencyContact = copyOfEmergencyContact;

        DeleteToolbarItem.IsEnabled = copyOfEmergencyContact.Exists;
    }

    private void ProfileEmergencyContactEditorPage_NavigatedTo(object sender, NavigatedToEventArgs e)
    {
    }

    private async void ToolbarItem_Clicked(object sender, EventArgs e)
    {
        await SubmitEmergencyContactChanges();
    }

    private async void DeleteToolbarItem_Clicked(object sender, EventArgs e)
    {
        EmergencyContact emergencyContact = ((EmergencyContactEditorViewModel) BindingContext).CurrentEmergencyContact;
        // The slot's id with no name asks for the contact's removal.
        if (await DisplayAlert("Delete Emergency Contact", "Ask for this emergency contact to be removed?", "Delete", "Cancel"))
        {
            // Only Id and Index are copied; every other field keeps the EmergencyContact defaults.
            await SendEmergencyContactChanges(new EmergencyContact { Id = emergencyContact.Id, Index = emergencyContact.Index });
        }
    }
}
