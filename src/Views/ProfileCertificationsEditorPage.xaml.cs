/*
 * Edits one certification that Shell passes in as a query parameter. When that value arrives,
 * OnCertificationChanged fills in defaults on a copy and puts the copy on the view model. Save
 * validates that copy and sends it. Delete asks for confirmation and then sends a certification
 * holding only its Id and Index. Both go through SendEmployeeCertificationUpdate, which shows a
 * loading popup, reports the service's reply, invalidates the service and navigates back one
 * level.
 */
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.Utility;
using ObsaLia.ViewModels;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Views;

[QueryProperty(nameof(CertificationPassedIn), nameof(CertificationPassedIn))]
public partial class ProfileCertificationsEditorPage : ContentPage
{
    /// <summary>
    /// Injected service that supplies the picker's certification types and the current
    /// certification list, and that receives updates.
    /// </summary>
    readonly EmployeeProfileService employeeProfileService;

    /// <summary>
    /// The generated bindable property calls OnCertificationChanged whenever its value changes,
    /// which is how the editor gets filled after navigation.
    /// </summary>
    [AutoBindable(OnChanged = nameof(OnCertificationChanged))]
    private readonly Certification _certificationPassedIn;

    public ProfileCertificationsEditorPage(EmployeeProfileService employeeProfileService)
    {
        this.employeeProfileService = employeeProfileService;
        this.InitializeComponent();

        // Picker items are set once, at construction, before any certification arrives.
        this.CertificationTypePicker.ItemsSource = this.employeeProfileService.GetCertificationTypes();
        this.NavigatedTo += this.ProfileCertificationsEditorPage_NavigatedTo;
    }

    private async Task SubmitEmployeeCertificationUpdate()
    {
        // Figure out if we're not ready to submit
        var viewModel = (CertificationEditorViewModel)this.BindingContext;
        // With nothing loaded into the editor, Save does nothing and shows no message.
        if (viewModel.CurrentCertification == null)
        {
            return;
        }

        // Each validation message is shown on its own line of the alert.
        var validationIssues = viewModel.CurrentCertification.Validate();
        // If we have validation issues, let the user know we can't submit
        if (validationIssues.Any())
        {
            await this.DisplayAlert("Validation Failed", string.Join("\n", validationIssues), "OK");
            return;
        }

        await this.SendEmployeeCertificationUpdate(viewModel.CurrentCertification);
    }

    /// <summary>
    /// Sends the update under the loading popup, shows the result and goes back; Delete sends one
    /// too.
    /// </summary>
    private async Task SendEmployeeCertificationUpdate(Certification certification)
    {
        var popup = Common.GetLoadingPopup("Loading...");
        this.ShowPopup(popup);

        try
        {
            var responseMessage = await this.employeeProfileService.UpdateEmployeeCertification(certification);
            // The popup is closed on both the success and failure paths before any alert appears.
            popup.Close();
            // A null reply skips the alert, but the service is still invalidated and the page
            // still navigates back.
            if (responseMessage is not null)
            {
                await this.DisplayAlert("Update Processed", responseMessage, "OK");
            }
            // Refresh the EmployeeProfileService to recognize the update
            this.employeeProfileService.Invalidate();
            // Go Up One Level in Shell
            await Shell.Current.GoToAsync("..");
        }
        catch (Exception e)
        {
            // On failure the page stays open and the service is not invalidated, so the user can
            // try again.
            popup.Close();
            await this.DisplayAlert("Update Error", e.Message, "OK");
        }
    }
    private async void OnCertificationChanged(Certification certification)
    {
        if (certification == null)
        {
            return;
        }

        // Pull the context off of the binding
        var viewModel = (CertificationEditorViewModel)this.BindingContext;

        // The editor works on a copy, so the passed-in certification keeps its values if the user
        // leaves without saving.
        var copyOfCertification = certification.ShallowCopy();

        copyOfCertification.CertificationNumber ??= "";
        copyOfCertification.HasCertificationDate = true;
        if (copyOfCertification.CertificationDate == null)
        {
            copyOfCertification.CertificationDate = DateTime.Today;
        }
        // Missing effective and expiration dates get fixed early and late defaults.
        if (copyOfCertification.EffectiveDate == null)
        {
            copyOfCertification.EffectiveDate = new DateTime(2000, 1, 1);
        }
        if (copyOfCertification.ExpirationDate == null)
        {
            copyOfCertification.ExpirationDate = new DateTime(2099, 12, 31);
        }
        copyOfCertification.Notes ??= "";

        // Ensure index is set if it is new
        if (copyOfCertification.Index == null)
        {
            // A new certification takes the next position after the existing ones: with 3
            // certifications it gets Index 3.
            var currentCertifications = await this.employeeProfileService.GetCertifications();
            copyOfCertification.Index = currentCertifications.Count;
        }

        viewModel.CurrentCertification = copyOfCertification;

        // Delete is only enabled for a certification that already exists.
        this.DeleteToolbarItem.IsEnabled = copyOfCertification.Exists;
    }

    private void ProfileCertificationsEditorPage_NavigatedTo(object? sender, NavigatedToEventArgs e)
    {
    }

    private async void SaveToolbarItem_Clicked(object sender, EventArgs e)
    {
        await this.SubmitEmployeeCertificationUpdate();
    }

    private async void DeleteToolbarItem_Clicked(object sender, EventArgs e)
    {
        var certification = ((CertificationEditorViewModel)this.BindingContext).CurrentCertification;
        // The slot's id with no type asks for the certification's removal.
        if (await this.DisplayAlert("Delete Certification", "Ask for this certification to be removed?", "Delete", "Cancel"))
        {
            // Only Id and Index are carried over, and every other field is left at its default.
            await this.SendEmployeeCertificationUpdate(new Certification { Id = certification.Id, Index = certification.Index });
        }
    }
}
