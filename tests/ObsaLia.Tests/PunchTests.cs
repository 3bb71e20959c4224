/*
 * Drives the signed-in app through clock-in and clock-out, costing selection, the schedule and
 * timecard pages and the home hours chart, then checks both the screens and the punches the server
 * recorded. Each test reads TestApp.Server once, which resets the server's data. Later app starts
 * through Home reuse that same state without resetting it, so server edits made mid-test carry
 * into the next host. Punch relies on each tap raising an alert before the answer, and Punches
 * narrows the server's list to the punches the app itself sent.
 */
using System.Text.Json.Nodes;
using ObsaLia.Host;
using ObsaLia.ViewModels;
using ObsaLia.Views;
using ObsaLia.Views.Drawables;
using static ObsaLia.Tests.HomeTests;

namespace ObsaLia.Tests;

// Punches, schedule and timecard, from the start against the server stand-in.
public class PunchTests
{
    /// <summary>
    /// Runs before on the host ahead of the start and returns only once the Welcome alert shows,
    /// which the tests take as Home having loaded; later alert counts in Punch then start after
    /// that alert.
    /// </summary>
    static async Task<PhoneHost> Home(Action<PhoneHost>? before = null)
    {
        var host = await TestApp.StartSignedIn(before: before);
        await host.WaitFor(() => host.Alerts.Any(a => a.Title == "Welcome"), what: "Home loaded");
        return host;
    }

    /// <summary>
    /// Keeps only entries with a dateTime, so entries in the day and time form, like the one the
    /// timecard test adds by hand, are left out and only punches the app posted are counted.
    /// </summary>
    static List<JsonObject> Punches(MobileApi.ServerState server)
        => server.List("punches").Select(p => p!.AsObject()).Where(p => p["dateTime"] is not null).ToList();

    /// <summary>
    /// Notes how many alerts exist, taps, then waits for the alert at index count + 1, skipping the
    /// one at index count that the tap raises first; with only Welcome shown, count is 1, the
    /// confirmation lands at index 1 and the returned answer at 2.
    /// </summary>
    static async Task<Alert> Punch(PhoneHost host, string button)
    {
        var count = host.Alerts.Count;
        await host.Tap(host.Find<Button>(b => b.Text == button)!);
        return await host.WaitFor(() => host.Alerts.Skip(count + 1).FirstOrDefault(), what: "the punch's answer");
    }

    static string Total(PhoneHost host) => host.Find<Label>(l => l.IsVisible && l.FormattedText?.ToString().StartsWith("Total: ") == true)!.FormattedText.ToString();

    [Fact]
    public async Task ClockInThenOutFromHomeShowsOnTodaysTimecard()
    {
        var server = TestApp.Server;
        using var host = await Home();
        // The message must end with today's date in the short date pattern of the culture the test
        // runs under.
        var @in = await Punch(host, "IN");
        // [^2] is the alert just before the answer, the confirmation that Punch skipped.
        Assert.Equal("Confirm Clock In", host.Alerts[^2].Title);
        Assert.StartsWith("Punch in at ", @in.Message);
        Assert.EndsWith($" on {DateTime.Today:d} succeeded", @in.Message);
        var @out = await Punch(host, "OUT");
        Assert.StartsWith("Punch out at ", @out.Message);
        // Order matters: the server list must hold the IN before the OUT.
        Assert.Equal(new[] { "IN", "OUT" }, Punches(server).Select(p => (string?)p["punchTypeInOut"]));

        await host.Tap(Card(host, "Hours"));
        var vm = (TimecardViewModel)(await host.WaitForPage<TimecardPage>()).BindingContext;
        var today = await host.WaitFor(() => vm.TimecardEvents.FirstOrDefault(e => e.CalendarDate == DateTime.Today), what: "today's card");
        Assert.False(string.IsNullOrEmpty(today.StartTime));
        Assert.False(string.IsNullOrEmpty(today.EndTime));
    }

    [Fact]
    public async Task ClockInWithCostingSendsTheChosenLevels()
    {
        var server = TestApp.Server;
        // Adding COST_ALLOCATION to the employee's punch settings makes the IN tap open the
        // costing page instead of punching at once.
        server.Employee(501)!["punchTypeConfig"] += ",COST_ALLOCATION";
        using var host = await Home();
        await host.Tap(host.Find<Button>(b => b.Text == "IN")!);
        var page = await host.WaitForPage<PunchCostingSelectPage>();
        var levels = page.DefaultViewModel.CostingLevels;
        Assert.Equal(new[] { "Department", "Task", "Facility" }, levels.Select(l => l.Description));

        // Submitting with no level chosen must raise the required-level alert and send nothing to
        // the server.
        await host.Tap(host.Find<Button>(b => b.Text == "Submit")!);
        await host.WaitFor(() => host.Alerts.FirstOrDefault(a => a.Title == "Must Select Required Levels"), what: "the required level");
        Assert.Empty(Punches(server));

        // Levels 0 and 2 each get an option; each pick opens the options page and returns to the
        // level page, whose level then holds the chosen option.
        foreach (var (level, option) in new[] { (0, "Rehab"), (2, "North Clinic") })
        {
            await host.Select(host.Find<CollectionView>()!, levels[level]);
            var options = await host.WaitForPage<PunchCostingSelectCenterPage>();
            await host.Select(host.Find<CollectionView>()!, options.DefaultViewModel.CostingOptions.Single(o => o.Description == option));
            await host.WaitForPage<PunchCostingSelectPage>();
            Assert.Equal(option, levels[level].SelectedOption!.Description);
        }
        await host.Tap(host.Find<Button>(b => b.Text == "Submit")!);
        await host.WaitFor(() => host.Alerts.FirstOrDefault(a => a.Title == "Punch Succeeded"), what: "the punch");
        await host.WaitForPage<HomePage>();
        var punch = Punches(server).Single();
        Assert.Equal("IN", (string?)punch["punchTypeInOut"]);
        // The test expects exactly this eight-value array, zero everywhere but the first and last
        // positions.
        Assert.Equal(new long[] { 12, 0, 0, 0, 0, 0, 0, 71 }, punch["costAllocations"]!.AsArray().Select(n => (long)n!));
    }

    [Fact]
    public async Task ScheduleShowsAPeriodAtATimeAndOpensTheFacilityInMaps()
    {
        var server = TestApp.Server;
        using var host = await Home();
        // Tapping the first event of the home page's schedule preview opens the schedule with that
        // day selected.
        var preview = (HomeViewModel)host.CurrentPage!.BindingContext;
        await host.Select(host.Find<CollectionView>()!, preview.SchedulePreviewEvents[0]);
        var page = await host.WaitForPage<SchedulePage>();
        var vm = (ScheduleViewModel)page.BindingContext;
        // Period gives the server's pay period around today for the company; the app must show the
        // same bounds.
        var (start, end, _) = server.Period(server.Company(1001), DateTime.Today);
        // Shift counts come from the server's data: 10 in this period, 5 in the one before and
        // none in the one after.
        await host.WaitFor(() => vm.ScheduleEvents.Count == 10 && vm.PeriodStartDate == start && vm.PeriodEndDate == end, what: "this period's shifts");
        Assert.Equal(preview.SchedulePreviewEvents[0].Date, vm.ScheduleEvents.Single(e => e.Selected == true).BusinessDate);

        // Periods are 14 days long, so Prev moves the start back 14 days and Next forward 14.
        await host.Tap(host.Find<Button>(b => b.Text == "Prev")!);
        await host.WaitFor(() => vm.PeriodStartDate == start.AddDays(-14) && vm.ScheduleEvents.Count == 5, what: "the last period");
        await host.Tap(host.Find<Button>(b => b.Text == "Next")!);
        // Waiting for !IsLoading as well keeps the next tap from landing while this period is
        // still loading.
        await host.WaitFor(() => vm.PeriodStartDate == start && !vm.IsLoading, what: "this period");
        await host.Tap(host.Find<Button>(b => b.Text == "Next")!);
        await host.WaitFor(() => vm.PeriodStartDate == start.AddDays(14) && vm.ScheduleEvents.Count == 0, what: "the next period");
        Assert.Contains(PhoneHost.Descendants((Element)host.Find<CollectionView>()!.EmptyView).OfType<Label>(), l => l.Text == "No schedule found");

        await host.Tap(host.Find<Button>(b => b.Text == "Now")!);
        await host.WaitFor(() => vm.PeriodStartDate == start && vm.ScheduleEvents.Count == 10, what: "back to now");
        await host.Select(host.Find<CollectionView>()!, vm.ScheduleEvents[0]);
        // Selecting a shift at a facility with a location raises a map request whose text is the
        // coordinates followed by the facility name.
        var map = await host.WaitFor(() => host.Requests.FirstOrDefault(r => r.Kind == "Map"), what: "the map");
        Assert.Equal("40.7306,-73.9866 North Clinic", map.Text);
        // A facility without a location raises an alert instead of a map request.
        await host.Select(host.Find<CollectionView>()!, vm.ScheduleEvents.Single(e => e.Facility == "Home Visits"));
        var missing = await host.WaitFor(() => host.Alerts.FirstOrDefault(a => a.Title == "Missing Location"), what: "no location");
        Assert.StartsWith("Home Visits does not have a location", missing.Message);
    }

    [Fact]
    public async Task TimecardShowsEachDayItsMissingPunchesAndThePeriodTotal()
    {
        var server = TestApp.Server;
        using var host = await Home();
        await host.Tap(Card(host, "Hours"));
        var vm = (TimecardViewModel)(await host.WaitForPage<TimecardPage>()).BindingContext;
        var (start, _, _) = server.Period(server.Company(1001), DateTime.Today);
        await host.WaitFor(() => vm.PeriodStartDate == start && !vm.IsLoading, what: "this period");
        await host.Tap(host.Find<Button>(b => b.Text == "Prev")!);
        // The checks below run on the previous period, which has one card per day, 14 in all.
        await host.WaitFor(() => vm.PeriodStartDate == start.AddDays(-14) && !vm.IsLoading, what: "the last period");

        Assert.Equal(14, vm.TimecardEvents.Count);
        var first = vm.TimecardEvents[0];
        Assert.Equal((start.AddDays(-14), "07:00 AM", "03:00 PM", "07:00 AM - 03:00 PM", "8.00 [Regular]"),
            (first.CalendarDate, first.StartTime, first.EndTime, first.ShiftSchedule, first.PayCode));
        // The fifth day has an IN with no OUT; it is flagged and counted in the 1 Missing label.
        Assert.True(vm.TimecardEvents[4].MissingOutPunch);
        Assert.NotNull(host.Find<Label>(l => l.Text == "1 Missing"));
        Assert.Equal("Total: 32.5 hours", Total(host));

        // Adds an OUT by hand in the server's day and time form; after Refresh the missing count
        // clears and the total rises by 8 hours, from 32.5 to 40.5.
        server.List("punches").Add(new JsonObject { ["employeeOid"] = 501L, ["day"] = -10, ["time"] = "15:00", ["punchTypeInOut"] = "OUT" });
        await host.Tap(host.Find<ToolbarItem>(t => t.Text == "Refresh")!);
        await host.WaitFor(() => host.Find<Label>(l => l.Text == "All Good!"), what: "all good");
        Assert.Equal("Total: 40.5 hours", Total(host));

        // EndSession clears sessions and changes the PIN, so the app can neither use its session
        // nor sign in again, and the next load must fail.
        TestApp.EndSession(server);
        await host.Tap(host.Find<Button>(b => b.Text == "Next")!);
        await host.WaitFor(() => host.Alerts.FirstOrDefault(a => a.Title == "Load Failure"), what: "the failed load");
        await host.WaitFor(() => !vm.IsLoading, what: "the load ended");
        // A failed load leaves the period where it was instead of moving to the next one.
        Assert.Equal(start.AddDays(-14), vm.PeriodStartDate);
    }

    [Fact]
    public async Task HomeChartsThePeriodsHoursFromTheSamePunches()
    {
        var server = TestApp.Server;
        // A pair from 06:45 to 15:15 today is 8.5 hours, which the chart must show as one Regular
        // entry.
        AddPair(server, 0, "06:45", "15:15");
        using var host = await Home();
        // Returns null until the home view model turns the graph on, so WaitFor keeps polling;
        // then it hands back the chart's drawable.
        var drawable = await host.WaitFor(() => ((HomeViewModel)host.CurrentPage!.BindingContext).ShowTimecardGraph == true ? (HoursChartDrawable)host.Find<GraphicsView>()!.Drawable : null, what: "the chart");
        Assert.Equal(("Regular", 8.5m, "Y"), (drawable.Entries.Single().Name, drawable.Entries.Single().Value, drawable.Entries.Single().paramStr2));

        // Tapping the chart opens the timecard, whose total must match the chart's 8.5 hours.
        await host.Tap(host.Find<GraphicsView>()!);
        var vm = (TimecardViewModel)(await host.WaitForPage<TimecardPage>()).BindingContext;
        await host.WaitFor(() => !vm.IsLoading && vm.TimecardEvents.Count > 0, what: "the timecard");
        Assert.Equal("Total: 8.5 hours", Total(host));
    }

    [Fact]
    public async Task RequiredGpsStopsAPunchWithoutALocation()
    {
        var server = TestApp.Server;
        // With no device location and GPS not required, the punch still goes through, stored with
        // latitude 0.
        using (var host = await Home(h => h.Device.Location = null))
        {
            var punch = await Punch(host, "IN");
            Assert.Equal("Punch Succeeded", punch.Title);
            Assert.Equal(0.0, (double)Punches(server).Single()["lat"]!);
        }
        // The server state carries into the next host, so requiring GPS makes the location-less
        // OUT fail and no second punch is stored.
        server.Employee(501)!["punchTypeConfig"] += ",MOBILE_REQUIRE_GPS";
        using (var host = await Home(h => h.Device.Location = null))
        {
            var punch = await Punch(host, "OUT");
            Assert.Equal("Location Error", punch.Title);
            Assert.Single(Punches(server));
        }
        // Clearing the settings drops the requirement, and the new IN makes two stored punches.
        server.Employee(501)!["punchTypeConfig"] = "";
        using (var host = await Home(h => h.Device.Location = null))
        {
            Assert.Equal("Punch Succeeded", (await Punch(host, "IN")).Title);
            Assert.Equal(2, Punches(server).Count);
        }
    }
}
