/*
 * Sets up the app's shell. The constructor registers a route for each detail and editor page under
 * its type name. The flyout's log-out item signs the user out and then returns to the sign-in
 * page.
 */
using ObsaLia.Services;
using ObsaLia.Views;

namespace ObsaLia;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
        foreach (var page in new[]
        {
            typeof(ProfileDetailsPage), typeof(ProfileDetailsEditorPage), typeof(ProfileDetailsPhotoPage),
            typeof(ProfileBankingEditorPage), typeof(ProfileCertificationsEditorPage), typeof(ProfileEmergencyContactEditorPage),
            typeof(TimecardPage), typeof(SchedulePage), typeof(PunchCostingSelectPage), typeof(PunchCostingSelectCenterPage),
            typeof(PdfViewerPage), typeof(WorkflowChangePage), typeof(WorkflowChangeDetailPage), typeof(WorkflowTaskReviewPage),
            typeof(OpenShiftDetailsPage), typeof(MessengerConversationPage), typeof(BenefitsRequestSchedulePage),
        })
        {
            // The route name is the class name, so nameof(TimecardPage) names its route.
            Routing.RegisterRoute(page.Name, page);
        }
    }

    private async void LogOutMenuItem_Clicked(object? sender, EventArgs e)
    {
        FlyoutIsPresented = false;
        try
        {
            await IPlatformApplication.Current!.Services.GetRequiredService<AuthenticationService>().LogOut();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Log Out", ex.Message, "OK");
        }
        // This runs whether or not log-out succeeded, and the leading "//" makes the sign-in page
        // the new root.
        await GoToAsync("//" + Utility.Common.LoginRoute);
    }
}
