/*
 * Edits an employee's personal details passed in through Shell navigation. The incoming details
 * are copied, null phone and email fields become empty strings, and the copy is placed on the view
 * model. The toolbar button validates that copy and shows any errors. Otherwise it sends the
 * update through the service behind a loading popup, calls Invalidate on the service, and
 * navigates back. Both handlers cast BindingContext to the view model, so it must be set before
 * details arrive or the button is tapped.
 */
using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.Utility;
using ObsaLia.ViewModels;
using CommunityToolkit.Maui.Behaviors;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Maui.Core;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Views;

[QueryProperty(nameof(PersonalDetailsPassedIn), nameof(PersonalDetailsPassedIn))]
public partial class ProfileDetailsEditorPage : ContentPage
{
    private readonly EmployeeProfileService employeeProfileService;

    public ProfileDetailsEditorPage(EmployeeProfileService employeeProfileService)
    {
        this.employeeProfileService = employeeProfileService;

        InitializeComponent();

        // This runs after InitializeComponent, because the picker only exists once the XAML has
        // loaded.
        AddressStatePicker.ItemsSource = Common.StateAbbreviations;
    }

    /// <summary>
    /// The generator builds a bindable property from this field, and the query attribute sets it,
    /// which then triggers OnPersonalDetailsChange.
    /// </summary>
    [AutoBindable(OnChanged = nameof(OnPersonalDetailsChange))]
    private readonly ProfileDetails? _personalDetailsPassedIn;

    private void OnPersonalDetailsChange(ProfileDetails? profileDetails)
    {
        if (profileDetails == null)
        {
            return;
        }

        // Edits happen on the copy that ShallowCopy returns, not on the object passed in.
        ProfileDetails newProfileDetails = profileDetails.ShallowCopy();

        // A null HomePhoneNumber, for example, is bound as "".
        newProfileDetails.CellPhoneNumber ??= "";
        newProfileDetails.HomePhoneNumber ??= "";
        newProfileDetails.WorkPhoneNumber ??= "";

        newProfileDetails.PersonalEmailAddress ??= "";
        newProfileDetails.WorkEmailAddress ??= "";

        ((ProfileDetailsEditorViewModel)BindingContext).CurrentPersonalDetails = newProfileDetails;
    }

    private async Task SubmitPersonalDetailsChanges()
    {
        var profileDetailsEditorVM = (ProfileDetailsEditorViewModel)BindingContext;
        if (profileDetailsEditorVM.CurrentPersonalDetails == null)
        {
            return;
        }

        var errorList = profileDetailsEditorVM.CurrentPersonalDetails.Validate();

        if (errorList.Any())
        {
            // Each error appears on its own line, and the page stays open.
            await DisplayAlert("Validation Failed", string.Join("\n", errorList), "OK");
        }
        else
        {
            var loadingPopup = Common.GetLoadingPopup("Loading...");
            this.ShowPopup(loadingPopup);

            try
            {
                string updateResult = await employeeProfileService.UpdateEmployeePersonalDetails(profileDetailsEditorVM.CurrentPersonalDetails);

                // An empty result skips the alert but still continues on to navigate back.
                if (!string.IsNullOrEmpty(updateResult))
                {
                    await DisplayAlert("Update Succeeded", updateResult, "OK");
                }

                employeeProfileService.Invalidate();

                loadingPopup.Close();

                await Shell.Current.GoToAsync("..");
            }
            catch (Exception ex)
            {
                // On failure the page and its edits stay in place so the user can retry.
                loadingPopup.Close();

                await DisplayAlert("Update Error", ex.Message, "OK");
            }
        }
    }

    private async void ToolbarItem_Clicked(object sender, EventArgs e)
    {
        await SubmitPersonalDetailsChanges();
    }
}
