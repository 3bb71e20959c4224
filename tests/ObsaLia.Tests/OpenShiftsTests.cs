/*
 * Drives the open-shifts screens through a simulated phone host signed in against in-process
 * server JSON, then checks both what the pages render and what the server state now holds.
 * OpenShifts signs in, navigates and waits for a loaded, non-empty list. Row and Rows rebuild rows
 * from the list's own item template so labels and colours can be read as bound. Shift returns a
 * shift's live JSON node, whose bids array the tests edit directly so the next reload sees other
 * users' bids. Shown polls the view model until a shift reaches a wanted state, because reloads
 * replace items asynchronously.
 */
using System.Text.Json.Nodes;
using MobileApi;
using ObsaLia.Host;
using ObsaLia.Models;
using ObsaLia.ViewModels;
using ObsaLia.Views;
using ObsaLia.Views.Component;

namespace ObsaLia.Tests;

// Open shifts: the list, its filter, a request and its cancel, and the scheduler's bidders and approval.
public class OpenShiftsTests
{
    /// <summary>Signs in and opens Open Shifts from the flyout; waits for the list.</summary>
    static async Task<(PhoneHost host, OpenShiftViewModel list)> OpenShifts(string username = "jdoe", string pin = "1234")
    {
        // Default credentials give the employee account; the scheduler test passes the second
        // account, which opens a details page instead of an action sheet.
        var host = await TestApp.StartSignedIn(username: username, pin: pin);
        await host.GoTo("//OpenShiftPage");
        // The cast throws if the page is bound to anything but an OpenShiftViewModel.
        var list = (OpenShiftViewModel)(await host.WaitForPage<OpenShiftPage>()).BindingContext;
        // Requiring a non-empty list as well as !IsLoading keeps a list that is not loading but
        // still empty from passing the wait.
        await host.WaitFor(() => !list.IsLoading && list.OpenShifts.Count > 0, what: "open shifts");
        return (host, list);
    }

    /// <summary>A row as the list shows it: the item template made for the shift.</summary>
    static Task<View> Row(PhoneHost host, object item) => host.Run(() =>
    {
        // CreateContent builds a fresh copy of the template outside the list; setting
        // BindingContext next makes its bindings resolve against the given shift.
        var row = (View)host.Find<CollectionView>()!.ItemTemplate.CreateContent();
        row.BindingContext = item;
        return row;
    });

    /// <summary>Each row's labels, e.g. "Facility: North Clinic | ... | Bidders: 1 | Status: Pending".</summary>
    static Task<List<string>> Rows(PhoneHost host, IEnumerable<object> items) => host.Run(async () =>
    {
        var rows = new List<string>();
        // ToList copies the items first, so the loop does not enumerate the live collection across
        // the awaits inside it.
        foreach (var item in items.ToList())
            rows.Add(string.Join(" | ", PhoneHost.Descendants(await Row(host, item)).OfType<Label>().Select(l => l.FormattedText?.ToString() ?? l.Text)));
        return rows;
    });

    /// <summary>
    /// Single throws when the id is missing or repeated. The node is the one held in server state,
    /// so adding to its "bids" array changes what the next load returns.
    /// </summary>
    static JsonObject Shift(ServerState server, long id) => server.List("openShifts").Select(s => s!.AsObject()).Single(s => (long)s["shiftSwapId"]! == id);

    /// <summary>
    /// The lookup runs against the current collection on every poll and yields null until a shift
    /// with the id satisfies when, so it still finds the shift after a reload swaps in new objects.
    /// </summary>
    static Task<OpenShift> Shown(PhoneHost host, OpenShiftViewModel list, long id, Func<OpenShift, bool> when, string what)
        => host.WaitFor(() => list.OpenShifts.FirstOrDefault(s => s.Id == id && when(s)), what: what);

    [Fact]
    public async Task ListShowsStatusColoursAndBidderCountsAndReloads()
    {
        var server = TestApp.Server;
        var (host, list) = await OpenShifts();
        // The host comes out of a tuple, so this using declaration is what disposes it when the
        // test ends.
        using var phone = host;
        var rows = await Rows(host, list.OpenShifts);
        // Id is nullable; .Value would throw for a shift that came back without one.
        Assert.Equal(new[] { 701L, 702, 703, 704, 705, 706 }, list.OpenShifts.Select(s => s.Id!.Value));
        Assert.Contains("Facility: North Clinic", rows[0]);
        // Only each row's last two labels are compared: "Facility: … | Unit: … | Bidders: 1 |
        // Status: Pending" splits on " | " and TakeLast(2) keeps "Bidders: 1 | Status: Pending".
        Assert.Equal(new[] { "Bidders: 0 | Status: Open", "Bidders: 1 | Status: Pending", "Bidders: 1 | Status: Approved", "Bidders: 2 | Status: Declined", "Bidders: 0 | Status: Cancelled", "Bidders: 2 | Status: Open" },
            rows.Select(r => string.Join(" | ", r.Split(" | ").TakeLast(2))));
        // The templates are built inside host.Run, as in Rows; the cast to Border throws if the
        // template's root is anything else.
        var colours = await host.Run(async () =>
        {
            var all = new List<Color?>();
            foreach (var shift in list.OpenShifts) all.Add(((Border)await Row(host, shift)).BackgroundColor);
            return all;
        });
        // Both Open shifts (first and sixth) have no background; Pending, Approved, Declined and
        // Cancelled each get their own colour.
        Assert.Equal(new Color?[] { null, Colors.Khaki, Colors.LightGreen, Colors.Tomato, Colors.OrangeRed, null }, colours);

        ((JsonArray)Shift(server, 701)["bids"]!).Add(new JsonObject { ["employeeOid"] = 503L, ["name"] = "Lee Park", ["statusId"] = 71L });
        // Shift 701 had no bids, so after the Refresh toolbar reload its count must go from 0 to
        // 1.
        await host.Tap(host.Find<ToolbarItem>(t => t.Text == "Refresh")!);
        await Shown(host, list, 701, s => s.BidderCount == 1, "Refresh shows the new bidder");

        ((JsonArray)Shift(server, 701)["bids"]!).Add(new JsonObject { ["employeeOid"] = 504L, ["name"] = "Sam Ortiz", ["statusId"] = 71L });
        // Setting IsRefreshing stands for a pull gesture; the second added bid must raise the
        // count to 2.
        await host.Run(() => host.Find<RefreshView>()!.IsRefreshing = true);
        await Shown(host, list, 701, s => s.BidderCount == 2, "a pull shows the next bidder");
        // After the pull-driven reload the view model has to clear IsRefreshing again.
        Assert.False(await host.Run(() => host.Find<RefreshView>()!.IsRefreshing));
    }

    /// <summary>Opens the filter popup, picks a value in each named picker and presses the button.</summary>
    static async Task Filter(PhoneHost host, string button, params (string picker, string value)[] picks)
    {
        await host.Tap(host.Find<ToolbarItem>(t => t.Text == "Filter")!);
        // LastOrDefault takes the newest popup, so the one the Filter item just opened is the one
        // searched.
        var popup = await host.WaitFor(() => host.Popups.LastOrDefault(), what: "the filter popup");
        foreach (var (picker, value) in picks)
        {
            var field = host.Find<StringPickerField>(f => f.Title == picker, popup)!;
            // Checking that the value is offered first makes a missing option fail here with a
            // plain assertion rather than inside Select.
            Assert.Contains(value, field.ItemsSource);
            await host.Select(host.Find<Picker>(root: field)!, value);
        }
        // The button is either "Filter", which applies the picks, or "Reset", which is pressed
        // with no picks.
        await host.Tap(host.Find<Button>(b => b.Text == button, popup)!);
    }

    [Fact]
    public async Task FilterNarrowsTheListAndResetRestoresIt()
    {
        _ = TestApp.Server;
        var (host, list) = await OpenShifts();
        using var phone = host;
        // All three picks must hold at once: only 701 and 706 are Open RN shifts at the chosen
        // facility.
        await Filter(host, "Filter", ("Facility", "North Clinic"), ("Position", "RN"), ("Status", "Open"));
        Assert.Equal(new[] { 701L, 706 }, list.OpenShifts.Select(s => s.Id!.Value));

        // Reset with no picks brings back all six shifts and clears Filtered.
        await Filter(host, "Reset");
        Assert.Equal(6, list.OpenShifts.Count);
        Assert.False(list.Filtered);

        // The "d" format is the current culture's short date, the same text the date picker is
        // expected to list; with unit, date and shift window together only 703 remains.
        await Filter(host, "Filter", ("Unit", "ER"), ("Date", DateTime.Today.AddDays(4).ToString("d")), ("Shift", "07:00 ➜ 19:00"));
        Assert.Equal(new[] { 703L }, list.OpenShifts.Select(s => s.Id!.Value));
    }

    [Fact]
    public async Task EmployeeRequestsAShift()
    {
        var server = TestApp.Server;
        var (host, list) = await OpenShifts();
        using var phone = host;
        // Selecting a shift as an employee raises an action sheet; its single "Request Shift"
        // choice sends the request, and the alert message confirms it.
        await host.Select(host.Find<CollectionView>()!, list.OpenShifts.Single(s => s.Id == 701));
        await host.WaitFor(() => host.Alerts.FirstOrDefault(a => a.Message == "An administrator will review your request"), what: "the request accepted");
        Assert.Equal(new[] { "Request Shift" }, host.Alerts.Single(a => a.Kind == "ACTIONSHEET").Buttons);

        // After the request, the reloaded shift is Pending with one bidder, and the server's first
        // bid belongs to employee 501.
        var shift = await Shown(host, list, 701, s => s.IsPending, "the shift requested");
        Assert.Equal(1, shift.BidderCount);
        Assert.Equal(501, (long)Shift(server, 701)["bids"]![0]!["employeeOid"]!);
    }

    [Fact]
    public async Task EmployeeCancelsARequest()
    {
        var server = TestApp.Server;
        var (host, list) = await OpenShifts();
        using var phone = host;
        // Shift 702 is the one this employee already bid on (Bidders: 1, Pending); Single below
        // throws unless its row holds exactly one button.
        var requested = list.OpenShifts.Single(s => s.Id == 702);
        var button = await host.Run(async () => PhoneHost.Descendants(await Row(host, requested)).OfType<Button>().Single());
        Assert.Equal("Cancel Request", button.Text);
        await host.Tap(button);
        await host.WaitFor(() => host.Alerts.FirstOrDefault(a => a.Title == "Request Cancelled"), what: "the request cancelled");

        // Cancelling must both reopen the shift in the list with zero bidders and empty its bids
        // array on the server.
        var shift = await Shown(host, list, 702, s => s.IsOpen, "the shift open again");
        Assert.Equal(0, shift.BidderCount);
        Assert.Empty(Shift(server, 702)["bids"]!.AsArray());
    }

    [Fact]
    public async Task SchedulerSeesBiddersAndAssignsTheShift()
    {
        var server = TestApp.Server;
        var (host, list) = await OpenShifts("msmith", "4321");
        using var phone = host;
        await host.Select(host.Find<CollectionView>()!, list.OpenShifts.Single(s => s.Id == 706));
        var details = (OpenShiftDetailsViewModel)(await host.WaitForPage<OpenShiftDetailsPage>()).BindingContext;
        // The details page loads bidders separately, so the wait covers both the loading flag and
        // the expected two bidders.
        await host.WaitFor(() => !details.IsLoading && details.Bidders.Count == 2, what: "the bidders");
        // Find returns the first Border on the page, which is taken to be the summary card.
        var summary = await host.Run(() => host.Find<Border>()!);
        // "Bidders: 2/2" reads BidderCount over BidderTotal; after the approval below the count
        // drops to 1 while the total stays 2.
        Assert.Equal("Unit: ICU | Position: RN | Shift: 19:00 - 07:00 | Duration: 11.50 hours | Status: Open | Bidders: 2/2",
            string.Join(" | ", PhoneHost.Descendants(summary).OfType<Label>().Select(l => l.FormattedText.ToString())));
        Assert.Equal(new[] { "Lee Park Pending", "Sam Ortiz Pending" }, details.Bidders.Select(b => $"{b.Name} {b.BidStatusStr}"));

        // Selecting the first bidder assigns the shift; the other bidder is declined at the same
        // time.
        await host.Select(host.Find<CollectionView>()!, details.Bidders[0]);
        await host.WaitFor(() => details.Bidders.FirstOrDefault(b => b.BidStatusStr == "Approved"), what: "the assignment");
        Assert.Equal("Assign Shift", host.Alerts.Last().Title);
        Assert.Equal(new[] { "Lee Park Approved", "Sam Ortiz Declined" }, details.Bidders.Select(b => $"{b.Name} {b.BidStatusStr}"));
        Assert.Equal(("Approved", 1, 2), (details.OpenShift.BidStatusStr, details.OpenShift.BidderCount, details.OpenShift.BidderTotal));
        // The server's bid status ids, in stored bid order, must be 75 then 73 after the
        // assignment.
        Assert.Equal(new long[] { 75, 73 }, Shift(server, 706)["bids"]!.AsArray().Select(b => (long)b!["statusId"]!));

        // ".." pops back to the list, which must show the shift as Approved after returning.
        await host.GoTo("..");
        await Shown(host, list, 706, s => s.IsApproved, "the shift approved in the list");
    }
}
