/*
 * Runs the app's Home page and its prompts end to end through a PhoneHost started against
 * TestApp.Server. Each test seeds or changes the server's JSON lists, starts the app, and then
 * checks both the view model and what the app wrote back to the server. Loaded and Card are shared
 * with other tests: Loaded waits until Home has employee data, a week preview and the Welcome
 * alert, and Card finds a Home card by the text of its first label. Alert answers and permission
 * states are queued on the host before the step that reads them, because the app uses them up as
 * its prompts appear.
 */
using System.Text.Json.Nodes;
using MobileApi;
using ObsaLia.Host;
using ObsaLia.Models;
using ObsaLia.Utility;
using ObsaLia.ViewModels;
using ObsaLia.Views;
using ObsaLia.Views.Drawables;

namespace ObsaLia.Tests;

// Home, app alerts, consent and the notification prompts, from the start against the server stand-in.
public class HomeTests
{
    /// <summary>A punch pair of the employee on a day of the current pay period (day 0 is its first day, never after today).</summary>
    internal static void AddPair(ServerState server, int day, string @in, string @out)
    {
        // Adds two punch records for oid 501 on the same day offset, IN first and then OUT. For
        // example, AddPair(server, 0, "07:00", "15:00") adds 8 hours on the first day of the
        // period, and the refresh test expects exactly that as one Regular chart entry of 8.
        foreach (var (time, type) in new[] { (@in, "IN"), (@out, "OUT") })
            server.List("punches").Add(new JsonObject { ["employeeOid"] = 501L, ["day"] = day, ["time"] = time, ["punchTypeInOut"] = type });
    }

    /// <summary>The card (border) of Home that shows <paramref name="title"/>.</summary>
    internal static Border Card(PhoneHost host, string title)
        => host.Find<Border>(b => PhoneHost.Descendants(b).OfType<Label>().FirstOrDefault()?.Text == title)!;

    static async Task<HomeViewModel> Loaded(PhoneHost host)
    {
        var home = await host.WaitForPage<HomePage>();
        var vm = (HomeViewModel)home.BindingContext;
        // Waits for all three conditions together because each arrives from a separate load, so
        // waiting for the page alone would race the data.
        await host.WaitFor(() => vm.EmployeeData is not null && vm.SchedulePreviewEvents.Count > 0 && host.Alerts.Any(a => a.Title == "Welcome"), what: "Home loaded");
        return vm;
    }

    [Fact]
    public async Task HomeShowsTheEmployeeTheWeekAndTheHoursReloadsAndOpensItsPages()
    {
        var server = TestApp.Server;
        using var host = await TestApp.StartSignedIn();
        var vm = await Loaded(host);
        Assert.Equal("Jane Doe", vm.EmployeeData.Name);
        var photo = ((FileImageSource)host.Find<Image>()!.Source).File;
        // The photo file written by the app must match, byte for byte, the base64 data of the
        // server's first photo.
        Assert.Equal(Convert.FromBase64String((string)server.List("photos")[0]!["data"]!), File.ReadAllBytes(photo));

        // The preview starts on the Monday of the current week. If today is a Wednesday, monday
        // falls two days earlier and the seven dates run from Monday to Sunday.
        var monday = Common.GetStartOfWeek(DateTime.Today, DayOfWeek.Monday);
        Assert.Equal(Enumerable.Range(0, 7).Select(d => monday.AddDays(d)), vm.SchedulePreviewEvents.Select(e => e.Date));
        Assert.Equal(SchedulePreviewEvent.Type.Day, vm.SchedulePreviewEvents[0].ShiftType);
        Assert.Equal(SchedulePreviewEvent.Type.None, vm.SchedulePreviewEvents[6].ShiftType);
        Assert.Equal(DateTime.Today, vm.SchedulePreviewEvents.Single(e => e.IsToday).Date);
        Assert.All(new[] { "Schedule", "Clock In/Out", "Hours" }, title => Assert.True(Card(host, title).IsVisible));
        // With no punches yet in the period, the hours chart is expected to be hidden.
        Assert.False(vm.ShowTimecardGraph);

        // Refresh: the hours worked since the start are drawn; pull: the new photo shows.
        AddPair(server, 0, "07:00", "15:00");
        await host.Tap(host.Find<ToolbarItem>(t => t.Text == "Refresh")!);
        // The lambda returns null until ShowTimecardGraph is true, and WaitFor hands back the
        // drawable once it appears.
        var drawable = await host.WaitFor(() => vm.ShowTimecardGraph == true ? (HoursChartDrawable)host.Find<GraphicsView>()!.Drawable : null, what: "the chart");
        Assert.Equal(("Regular", 8m), (drawable.Entries.Single().Name, drawable.Entries.Single().Value));
        // A new guid on the first photo is what marks it as changed. Setting IsRefreshing through
        // Run then triggers the pull-to-refresh on the host's dispatcher.
        server.List("photos")[0]!["guid"] = Guid.NewGuid().ToString();
        await host.Run(() => host.Find<RefreshView>()!.IsRefreshing = true);
        await host.WaitFor(() => ((FileImageSource)host.Find<Image>()!.Source).File != photo, what: "the new photo");

        // The first Border on Home leads to profile details, the Hours card leads to the timecard,
        // and selecting a preview day opens the schedule on that date.
        await host.Tap(host.Find<Border>()!);
        await host.WaitForPage<ProfileDetailsPage>();
        await host.GoTo("..");
        await host.Tap(Card(host, "Hours"));
        await host.WaitForPage<TimecardPage>();
        await host.GoTo("..");
        await host.Select(host.Find<CollectionView>()!, vm.SchedulePreviewEvents[0]);
        var schedule = await host.WaitForPage<SchedulePage>();
        Assert.Equal(monday, schedule.SelectedDate);
    }

    [Fact]
    public async Task NonBlockingAlertsShowOnceEach()
    {
        var server = TestApp.Server;
        // A second alert with blockUsage false sits next to the existing Welcome alert, so the
        // first run expects two alerts in that order.
        server.List("alerts").Add(JsonNode.Parse("""{"id":3,"subject":"Holiday pay","body":"Dec 25 pays double.","blockUsage":false,"guid":"9a8b7c6d-5e4f-4a3b-2c1d-0e9f8a7b6c5d"}"""));
        Dictionary<string, string> stored;
        using (var first = await TestApp.StartSignedIn())
        {
            await first.WaitFor(() => first.Alerts.Count == 2, what: "both alerts");
            Assert.Equal(new[] { "Welcome", "Holiday pay" }, first.Alerts.Select(a => a.Title));
            await first.Tap(Card(first, "Hours"));
            await first.WaitForPage<TimecardPage>();
            await first.GoTo("..");
            await first.WaitForPage<HomePage>();
            // Copies the secure values into a new dictionary before the first host is disposed, so
            // the second start can seed its device with them.
            stored = new(first.Device.SecureValues);
        }
        // Start rather than StartSignedIn, so the second run relies only on the copied secure
        // values, including whatever records the alerts as already shown.
        using var second = await TestApp.Start(h => { foreach (var kv in stored) h.Device.SecureValues[kv.Key] = kv.Value; });
        var vm = (HomeViewModel)(await second.WaitForPage<HomePage>()).BindingContext;
        await second.WaitFor(() => vm.SchedulePreviewEvents.Count > 0, what: "Home loaded");
        // Gives any late alert time to appear; without the delay, Assert.Empty could pass before
        // the alerts had loaded.
        await Task.Delay(500);
        Assert.Empty(second.Alerts);
    }

    [Fact]
    public async Task ConsentIsAskedOnHomeAndAnsweredOnTheConsentPage()
    {
        var server = TestApp.Server;
        server.List("consentMessages").Add(JsonNode.Parse("""{"systemConsentMessageId":3,"companyId":1001,"title":"Location","message":"May we record where you punch?"}"""));
        // The "NO" is queued before start, so the consent prompt that Home raises gets it as its
        // answer.
        using var host = await TestApp.StartSignedIn(before: h => h.AlertAnswers.Enqueue("NO"));
        var prompt = await host.WaitFor(() => host.Alerts.FirstOrDefault(a => a.Title == "Location"), what: "the consent prompt");
        Assert.Equal("NO", prompt.Answer);
        // The new message is the third entry in the list, so its answers record is read at index
        // 2.
        await host.WaitFor(() => server.List("consentMessages")[2]!["answers"]?[0]?["approved"]?.GetValue<bool>() == false, what: "the refusal recorded");

        await host.GoTo("//ConsentPage");
        var page = await host.WaitForPage<ConsentPage>();
        var list = page.DefaultViewModel.ConsentMessages;
        await host.WaitFor(() => list.Count == 3, what: "the list");
        // The page lists all three messages: the first already approved and the other two now
        // refused.
        Assert.Equal(new bool?[] { true, false, false }, list.Select(m => m.Approved));

        host.AlertAnswers.Enqueue("Approve");
        await host.Select(host.Find<CollectionView>()!, list[1]);
        // "Approve" is queued before the selection so the single-button approval alert picks it.
        // The toast carries the server's reply for the second message.
        await host.WaitFor(() => host.Toasts.Contains("You have approved \"Photo Use\""), what: "the reply's message");
        Assert.Equal(new[] { "Approve" }, host.Alerts.Last().Buttons);
        await host.WaitFor(() => page.DefaultViewModel.ConsentMessages[1].Approved == true, what: "the list refreshed");

        // The company withdraws a message the page still lists: the refusal is shown and the page stays usable.
        server.List("consentMessages").RemoveAt(0);
        host.AlertAnswers.Enqueue("Deny");
        await host.Select(host.Find<CollectionView>()!, page.DefaultViewModel.ConsentMessages[0]);
        var error = await host.WaitFor(() => host.Alerts.FirstOrDefault(a => a.Title == "Consent Submit Approval Error"), what: "the refusal");
        Assert.Equal("This consent message is no longer available", error.Message);
        await host.Run(() => host.Find<RefreshView>()!.IsRefreshing = true);
        await host.WaitFor(() => page.DefaultViewModel.ConsentMessages.Count == 2, what: "the list reloaded");
        Assert.IsType<ConsentPage>(host.CurrentPage);
    }

    [Fact]
    public async Task NotificationPreferenceBannerSetsMobile()
    {
        var server = TestApp.Server;
        using var host = await TestApp.StartSignedIn();
        await Loaded(host);
        var banner = Card(host, "Set Notification Preference");
        Assert.True(banner.IsVisible);
        await host.Tap(banner);
        await host.WaitFor(() => !banner.IsVisible, what: "the banner gone");
        // No answer is queued here, yet the prompt is expected to have recorded YES, and the
        // employee's preference on the server becomes mobile.
        Assert.Equal("YES", host.Alerts.Single(a => a.Title == "Set Notification Preference").Answer);
        Assert.Equal("mobile", (string?)server.Employee(501)!["notificationPreference"]);
    }

    [Fact]
    public async Task EnableNotificationsBannerOpensTheSettingsUntilGranted()
    {
        _ = TestApp.Server;
        // Notification permission is denied before start, which makes the Get Notified banner
        // show.
        using var host = await TestApp.StartSignedIn(before: h => h.Permissions[typeof(Permissions.NotificationPermission)] = PermissionStatus.Denied);
        await Loaded(host);
        var banner = Card(host, "Get Notified");
        Assert.True(banner.IsVisible);
        await host.Tap(banner);
        await host.WaitFor(() => host.Requests.FirstOrDefault(r => r.Kind == "AppSettings"), what: "the settings");
        Assert.Contains(host.Alerts, a => a.Title == "Notification Permission");

        // Once permission is granted, a second tap on the same banner gives the restart toast
        // instead of opening settings.
        host.Permissions[typeof(Permissions.NotificationPermission)] = PermissionStatus.Granted;
        await host.Tap(banner);
        await host.WaitFor(() => host.Toasts.Contains("Notifications are enabled, please restart the app"), what: "the toast");
    }

    [Fact]
    public async Task NotificationDataOpensItsPage()
    {
        _ = TestApp.Server;
        using (var host = await TestApp.StartSignedIn())
        {
            // Handled on the host's dispatcher through Run, with only a route key in the data.
            await host.Run(() => Common.HandleNotificationNavigation(new() { ["route"] = "TimecardPage" }));
            await host.WaitForPage<TimecardPage>();
        }
        // A cold start: the data is kept and sign-in goes there instead of Home.
        static Task<PhoneHost> ColdStart(Dictionary<string, string> data) => TestApp.Start(h =>
        {
            // Stored credentials let Start sign in without the sign-in page. The next route is set
            // before start, so sign-in lands on that route.
            h.Device.SecureValues[Services.AuthenticationService.credentialsSecureStorageKey] = """{"companyName":"Acme Health","username":"jdoe","password":"1234"}""";
            Common.SetNextRoute(Common.GetRouteFromNotificationData(data));
        });
        using var cold = await ColdStart(new() { ["route"] = "//ConsentPage" });
        await cold.WaitForPage<ConsentPage>();
        // An absolute route replaces Home entirely, so no HomePage is left in the stack.
        Assert.DoesNotContain(cold.Pages, p => p is HomePage);

        // A page name opens above Home, and Back leads there, not to sign-in.
        using var named = await ColdStart(new() { ["route"] = "MessengerConversationPage", ["TopicId"] = "801" });
        var conversation = await named.WaitForPage<MessengerConversationPage>();
        Assert.Equal(801, conversation.TopicId);
        // A plain page name is pushed above Home inside HomeGroup, and its TopicId string "801"
        // arrives as the number 801. Going ".." therefore returns to Home.
        Assert.Equal("//HomeGroup/HomePage/MessengerConversationPage", await named.Run(() => named.Shell!.CurrentState.Location.OriginalString));
        await named.GoTo("..");
        await named.WaitForPage<HomePage>();
    }
}
