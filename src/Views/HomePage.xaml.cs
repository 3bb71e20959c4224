/*
 * Code-behind for the home screen. Each navigation to the page loads the signed-in employee's
 * summary, photo, status banners, a week schedule preview and the current timecard chart. It then
 * asks for pending consents the first time on this page instance, and finally shows unread
 * non-blocking alerts. The clock in and out buttons confirm with the user, gather a GPS location,
 * and then either hand off to a costing selection page or submit the punch directly. All data
 * comes through the injected services, with the session read from the authentication service, and
 * results go into the HomeViewModel bound as BindingContext.
 */
using System.Net.Http.Json;
using System.Text.Json;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Views;
using static ObsaLia.Api;
using ObsaLia.Models;
using ObsaLia.Permissions;
using ObsaLia.Services;
using ObsaLia.Utility;
using ObsaLia.ViewModels;
using ObsaLia.Views.Drawables;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Core;

namespace ObsaLia.Views;

public partial class HomePage : ContentPage
{
    readonly AlertService alertService;
    readonly AuthenticationService authenticationService;
    readonly EmployeeImageService employeeImageService;
    readonly ScheduleService scheduleService;
    readonly TimecardService timecardService;
    readonly ConsentService consentService;

    /// <summary>
    /// Set after the first consent prompt so later NavigatedTo events on this page instance skip
    /// PromptForConsent; nothing here resets it.
    /// </summary>
    bool promptedDuringSession = false;

    /// <summary>
    /// Its token is passed to every location lookup, and nothing in this class cancels it, so a
    /// lookup ends by completing or by the 15-second request timeout.
    /// </summary>
    readonly CancellationTokenSource locationCancellationTokenSource = new();

    public HomePage(AuthenticationService authenticationService, EmployeeImageService employeeImageService, ScheduleService scheduleService, TimecardService timecardService, ConsentService consentService, AlertService alertService)
    {
        this.alertService = alertService;
        this.authenticationService = authenticationService;
        this.employeeImageService = employeeImageService;
        this.scheduleService = scheduleService;
        this.timecardService = timecardService;
        this.consentService = consentService;
        InitializeComponent();
        // Pull-to-refresh reloads with reload set to true, and only afterwards clears the spinner,
        // so the spinner stays up for the whole load.
        HomeRefreshView.Command = new Command(async () =>
        {
            await LoadHomePage(true);
            HomeRefreshView.IsRefreshing = false;
        });
        NavigatedTo += HomePage_NavigatedTo;
        NavigatedFrom += HomePage_NavigatedFrom;
    }

    /// <summary>
    /// Ensures the LocationWhenInUse permission, requesting it when it is not already granted, then
    /// asks for a high-accuracy fix with a 15-second timeout. Callers get either a non-null
    /// location or an exception whose message is shown to the user.
    /// </summary>
    private async Task<Microsoft.Maui.Devices.Sensors.Location> GetLocation()
    {
        if (await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<Microsoft.Maui.ApplicationModel.Permissions.LocationWhenInUse>() != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
        {
            try
            {
                if (await Microsoft.Maui.ApplicationModel.Permissions.RequestAsync<Microsoft.Maui.ApplicationModel.Permissions.LocationWhenInUse>() != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
                {
                    throw new Exception("Failed to request LocationWhenInUse permission. Please enable this permission manually in system settings.");
                }
            }
            catch
            {
                throw;
            }
        }

        try
        {
            var request = new Microsoft.Maui.Devices.Sensors.GeolocationRequest(Microsoft.Maui.Devices.Sensors.GeolocationAccuracy.High, TimeSpan.FromSeconds(15));
            var location = await Microsoft.Maui.Devices.Sensors.Geolocation.Default.GetLocationAsync(request, locationCancellationTokenSource.Token);
            return location ?? throw new Exception("No location is available.");
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// A missing session throws before anything is shown. A location failure only aborts when the
    /// user config has RequireGPS_punch set to true; otherwise the punch continues with a null
    /// location.
    /// </summary>
    private async Task SubmitPunch(string punchType)
    {
        var authenticationData = authenticationService.sessionResponse ?? throw new Exception("Session not found");

        var userConfig = authenticationData.GetUserConfig();
        // Shown before the lookup and closed on both the success and failure paths, so it never
        // stays open after GetLocation returns or throws.
        var locationPopup = Common.GetLoadingPopup("Gathering Location...", false);
        this.ShowPopup(locationPopup);
        Microsoft.Maui.Devices.Sensors.Location? location = null;
        try
        {
            location = await GetLocation();
            locationPopup.Close();
        }
        catch (Exception e)
        {
            locationPopup.Close();
            // For example, a null config or RequireGPS_punch set to false skips this branch, and
            // the punch goes ahead with location still null.
            if (userConfig?.RequireGPS_punch == true)
            {
                await DisplayAlert("Location Error", $"Failed to get location: {e.Message}", "OK");
                return;
            }
        }

        List<CostingLevel>? costingLevels;
        try
        {
            costingLevels = await timecardService.GetCostingLevelDetails(location);
        }
        catch (Exception e)
        {
            await DisplayAlert("Costing Levels Load Error", e.Message, "OK");
            return;
        }
        // Any non-null list, even an empty one, sends the punch type, location and levels to the
        // costing page, which takes over the punch; only null falls through to direct submission
        // below.
        if (costingLevels != null)
        {
            await Shell.Current.GoToAsync("/PunchCostingSelectPage", new Dictionary<string, object?>() { {"PunchType", punchType}, {"Location", location}, {"CostingLevels", costingLevels} });
            return;
        }

        var punchPopup = Common.GetLoadingPopup("Submitting punch...", false);
        this.ShowPopup(punchPopup);
        try
        {
            var time = await timecardService.SubmitPunch(punchType, location);
            punchPopup.Close();
            // Uses the short time ("t") and short date ("d") formats of the current culture for
            // the returned punch time.
            await DisplayAlert("Punch Succeeded", $"Punch {punchType.ToLower()} at {time:t} on {time:d} succeeded", "OK");
        }
        catch (Exception e)
        {
            punchPopup.Close();
            await DisplayAlert("Punch Error", $"An error occurred while sending punch: {e.Message}", "OK");
        }
    }

    /// <summary>
    /// Each section sits in its own try block, so one failure shows its alert and the later
    /// sections still load; image errors are ignored without an alert. The refresh toolbar item is
    /// disabled for the duration so reloads from it cannot overlap.
    /// </summary>
    async Task LoadHomePage(bool reload)
    {
        var authenticationData = authenticationService.sessionResponse;
        if (authenticationData == null)
        {
            await DisplayAlert("Session Missing", "Session is missing, cannot load home page", "OK");
            return;
        }

        RefreshToolbarItem.IsEnabled = false;

        // The cast throws if BindingContext is not a HomeViewModel.
        var viewModel = (HomeViewModel)BindingContext;

        // Load employee summary
        try
        {
            viewModel.LoadEmployeeSummary(authenticationData);
        }
        catch (Exception e)
        {
            await DisplayAlert("Employee Summary Load Error", e.Message, "OK");
        }

        // Load image
        try
        {
            // The reload flag passes straight through; a null result leaves the current image in
            // place.
            var imageFile = await employeeImageService.LoadImageToFile(reload);
            if (imageFile != null)
            {
                UserImage.Source = ImageSource.FromFile(imageFile);
            }
        }
        catch
        {
        }

        TerminatedBorder.IsVisible = authenticationData.isTerminated;
        // The banner shows only when the flag compares equal to false.
        NotificationPreferenceBorder.IsVisible = authenticationData.hasNotificationPreferenceSetToMobile == false ? true : false;

        var notificationPermissionStatus = await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<NotificationPermission>();
        EnableNotificationsBorder.IsVisible = (!(notificationPermissionStatus == Microsoft.Maui.ApplicationModel.PermissionStatus.Granted));

        // The preview covers seven days from the start-of-week date computed with Monday as the
        // first day. Today's date is passed separately to the view model.
        var firstDayOfWeek = Common.GetStartOfWeek(DateTime.Now, DayOfWeek.Monday);
        try
        {
            var scheduleEvents = await scheduleService.GetEventsInPeriod(firstDayOfWeek, 7);
            viewModel.LoadScheduleEvents(firstDayOfWeek, DateTime.Now.Date, scheduleEvents);
        }
        catch (Exception e)
        {
            await DisplayAlert("Schedule Preview Error", e.Message, "OK");
        }

        // The graph is hidden before the fetch, so a failed fetch or an empty overview leaves it
        // hidden. It is shown only when the overview has at least one hours type summary.
        viewModel.ShowTimecardGraph = false;
        var drawable = (HoursChartDrawable)(HoursGraphicsView.Drawable);
        // Dark mode follows the app's requested theme and is false when there is no current
        // Application.
        drawable.DarkMode = Microsoft.Maui.Controls.Application.Current != null && Application.Current.RequestedTheme == Microsoft.Maui.ApplicationModel.AppTheme.Dark;
        try
        {
            var overview = await timecardService.GetCurrentTimecardOverview();
            drawable.Entries = overview?.GetHoursChartEntries();
            // Forces a redraw so the chart picks up the new Entries.
            HoursGraphicsView.Invalidate();
            viewModel.ShowTimecardGraph = overview != null && overview.HoursTypeSummaries != null && overview.HoursTypeSummaries.Any();
            viewModel.TimecardStartDate = overview?.StartDate;
            viewModel.TimecardEndDate = overview?.EndDate;
        }
        catch (Exception e)
        {
            await DisplayAlert("Timecard Overview Error", e.Message, "OK");
        }

        var userConfig = authenticationData.GetUserConfig();
        // Feature borders follow the user config; when the config is null, their visibility is
        // left as it was.
        if (userConfig != null)
        {
            SchedulePreviewBorder.IsVisible = userConfig.EnableSchedule;
            ClockInOutBorder.IsVisible = userConfig.EnableTime_punch || userConfig.EnableVisit_punch;
            TimecardSummaryBorder.IsVisible = userConfig.EnableTimecard;
        }

        RefreshToolbarItem.IsEnabled = true;
    }

    /// <summary>
    /// Shows cached alerts that do not block usage and are not yet read, one dialog at a time, and
    /// marks them read only after all have been dismissed. Blocking alerts are not handled here.
    /// Any error produces a single error alert.
    /// </summary>
    async Task PresentNonBlockingAlerts()
    {
        try
        {
            var alerts = await alertService.GetAlertsFromCache();
            if (alerts.Where(a => !a.BlockUsage).Any())
            {
                var readGuids = await AlertService.GetReadGuids();
                foreach (var alert in alerts.Where(a => !a.BlockUsage && !readGuids.Contains(a.Guid)))
                {
                    await DisplayAlert(alert.Subject, alert.Body, "OK");
                }
                // The filter reuses the same readGuids snapshot, so exactly the alerts just shown
                // are marked as read.
                await AlertService.MarkAsRead(alerts.Where(a => !a.BlockUsage && !readGuids.Contains(a.Guid)).ToList());
            }
        }
        catch (Exception e)
        {
            await DisplayAlert("Present Alert Error", e.Message, "OK");
        }
    }

    /// <summary>
    /// A message needs an answer when it has neither an employee consent id nor an approval value.
    /// Each one gets a YES/NO dialog whose answer is submitted right away. The first submit failure
    /// stops the remaining prompts.
    /// </summary>
    async Task PromptForConsent()
    {
        try
        {
            var consentMessages = await consentService.GetConsentMessages();
            var consentMessagesRequiringConsent = consentMessages.Where(cm => !cm.EmployeeConsentId.HasValue && !cm.Approved.HasValue).ToList();
            if (!consentMessagesRequiringConsent.Any())
            {
                return;
            }

            foreach (var consentMessage in consentMessagesRequiringConsent)
            {
                var message = consentMessage.Message + "\r\n\r\nNote: This value can be modified at any time via the Consent tab under Profile.";
                // DisplayAlert with accept and cancel buttons returns a bool, so the pattern
                // matches on every answer, and response is true for YES.
                if (await DisplayAlert(consentMessage.Title, message, "YES", "NO") is bool response)
                {
                    try
                    {
                        await consentService.ConsentToMessage(consentMessage, response);
                    }
                    catch (Exception e)
                    {
                        await DisplayAlert("Consent Prompt Submit Error", e.Message, "OK");
                        return;
                    }
                }
            }
        }
        catch (Exception e)
        {
            await DisplayAlert("Consent Prompt Load Error", e.Message, "OK");
            return;
        }
    }


    /// <summary>
    /// Order matters: the page loads first, then consent is prompted once per page instance, then
    /// alerts are shown, so the dialogs appear after the content has loaded.
    /// </summary>
    private async void HomePage_NavigatedTo(object? sender, NavigatedToEventArgs e)
    {
        await LoadHomePage(false);
        // The flag is set even when prompting returned early on an error, so no retry happens on
        // later navigations to this instance.
        if (!promptedDuringSession)
        {
            await PromptForConsent();
            promptedDuringSession = true;
        }
        await PresentNonBlockingAlerts();
    }

    /// <summary>
    /// Hides the graph on leaving; only the next load can show it again, and only if data is
    /// present.
    /// </summary>
    private void HomePage_NavigatedFrom(object? sender, NavigatedFromEventArgs e)
    {
        var viewModel = (HomeViewModel)BindingContext;
        viewModel.ShowTimecardGraph = false;
    }

    async void EmployeeDetailsBorder_Tapped(object? sender, TappedEventArgs e)
    {
        await Shell.Current.GoToAsync("ProfileDetailsPage");
    }

    private async void EnableNotificationsBorder_Tapped(object? sender, TappedEventArgs e)
    {
        // When permission is missing, explains the steps and opens the app's settings; when it is
        // already granted, a toast asks for a restart instead.
        if (await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<NotificationPermission>() != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
        {
            await DisplayAlert("Notification Permission", "Once you press 'OK' below, the system settings for PriveVio will open. Go to 'Notifications' and check 'All PriveVio Notifications'. Then restart the PriveVio app.", "OK");
            Microsoft.Maui.ApplicationModel.AppInfo.Current.ShowSettingsUI();
        }
        else
        {
            await Toast.Make("Notifications are enabled, please restart the app").Show();
        }
    }

    private async void ClockInButton_Clicked(object sender, EventArgs e)
    {
        // Answering NO returns before any location lookup or punch request.
        var response = await DisplayAlert("Confirm Clock In", $"Please confirm you would like to clock in", "YES", "NO");
        if (!response)
        {
            return;
        }

        await SubmitPunch("IN");
    }

    private async void ClockOutButton_Clicked(object sender, EventArgs e)
    {
        // Same confirmation flow as clock in, sending "OUT" as the punch type.
        var response = await DisplayAlert("Confirm Clock Out", $"Please confirm you would like to clock out", "YES", "NO");
        if (!response)
        {
            return;
        }

        await SubmitPunch("OUT");
    }

    private async void HoursBorder_Tapped(object? sender, TappedEventArgs e)
    {
        await Shell.Current.GoToAsync("TimecardPage");
    }

    private async void RefreshToolbarItem_Clicked(object? sender, EventArgs e)
    {
        await LoadHomePage(true);
    }

    // Ignore back button to avoid being logged out when pressing back
    protected override bool OnBackButtonPressed()
    {
        return true;
    }

    /// <summary>
    /// After the user confirms, updates the preference on the server, then reloads so the banner
    /// visibility reflects the new setting; failures are shown in an alert.
    /// </summary>
    private async void NotificationPreferenceBorder_Tapped(object sender, TappedEventArgs e)
    {
        var response = await DisplayAlert("Set Notification Preference", "Set your account's notification preference to mobile?", "YES", "NO");
        if (!response)
        {
            return;
        }

        try
        {
            await authenticationService.SetNotificationPreference();
            await LoadHomePage(true);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Set Notification Preference Error", ex.Message, "OK");
        }
    }

    /// <summary>
    /// Clearing the selection at the end re-fires this handler with an empty selection, which the
    /// early return absorbs. Clearing it also lets the same day be tapped again.
    /// </summary>
    private async void SchedulePreviewCollectionView_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (!e.CurrentSelection.Any())
        {
            return;
        }

        // The cast throws if the selected item is not a SchedulePreviewEvent. Events with IsNone
        // set do not navigate.
        var selectedEvent = (SchedulePreviewEvent)e.CurrentSelection[0];
        if (selectedEvent != null && !selectedEvent.IsNone)
        {
            var param = new Dictionary<string, object?>() { { "SelectedDate", selectedEvent.Date } };
            await Shell.Current.GoToAsync(nameof(SchedulePage), param);
        }

        if (sender != null)
        {
            var collectionView = (CollectionView)sender;
            collectionView.SelectedItem = null;
        }
    }
}
