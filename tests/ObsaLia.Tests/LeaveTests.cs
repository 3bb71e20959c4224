/*
 * Drives the balances, leave history, cancellation and leave request pages through PhoneHost,
 * reading list cards with the ListCards helpers. Results are checked against the server's "leaves"
 * list, which these tests expect to start with three requests: one Submitted, one Fully Approved
 * and one Disapproved. History waits for the history page and then for a list whose items pass a
 * condition, so a caller can also wait for a reload that shows a change. FillRequest fills the
 * request form and taps Next, leaving the caller on whatever page or alert follows.
 */
using ObsaLia.Host;
using ObsaLia.Models;
using ObsaLia.Views;
using ObsaLia.Views.Component;

namespace ObsaLia.Tests;

// Balances and leave: balances, history, cancelling and requesting leave.
public class LeaveTests
{
    [Fact]
    public async Task BalancesShowACardPerAccount()
    {
        _ = TestApp.Server;
        using var host = await TestApp.StartSignedIn();
        await host.GoTo("//BalancesPage");
        var list = await ListCards.List(host, c => c.ItemsSource is IList<BalanceSummary> { Count: > 0 });
        // Each card reads description, actual amount and available amount. Vacation's available 68
        // is 12 below its actual 80, the same as the hours of its Submitted request.
        Assert.Equal(
            new[] { "Vacation | Actual Amount: 80 | Available Amount: 68", "Sick | Actual Amount: 24 | Available Amount: 24" },
            ((IList<BalanceSummary>)list.ItemsSource).Select(b => ListCards.Text(ListCards.Card(list, b))));
    }

    static async Task<CollectionView> History(PhoneHost host, Func<IList<BenefitHistorySummary>, bool> shown)
    {
        await host.WaitForPage<BenefitsHistoryPage>();
        // The condition is applied to each candidate list's items, so a list that is still loading
        // or stale does not satisfy the wait.
        return await ListCards.List(host, c => c.ItemsSource is IList<BenefitHistorySummary> items && shown(items));
    }

    [Fact]
    public async Task HistoryShowsEveryAccountOrOneColouredByStatus()
    {
        _ = TestApp.Server;
        using var host = await TestApp.StartSignedIn();
        await host.GoTo("//BenefitsHistoryPage");
        var list = await History(host, items => items.Count > 0);
        var cards = ((IList<BenefitHistorySummary>)list.ItemsSource).Select(l => ListCards.Card(list, l)).ToList();
        Assert.Equal(
            new[]
            {
                $"Vacation | {new DateTime(2027, 1, 4):d} - {new DateTime(2027, 1, 5):d} | Status: Submitted | Duration: 12.0 hours",
                $"Vacation | {new DateTime(2026, 11, 2):d} - {new DateTime(2026, 11, 3):d} | Status: Fully Approved | Duration: 16.0 hours",
                $"Sick | {new DateTime(2026, 10, 15):d} - {new DateTime(2026, 10, 15):d} | Status: Disapproved | Duration: 8.0 hours",
            },
            cards.Select(ListCards.Text));
        // The status sets the colour: Khaki for Submitted, LightGreen for Fully Approved and
        // LightCoral for Disapproved. Cards are listed newest first.
        Assert.Equal(new[] { Colors.Khaki, Colors.LightGreen, Colors.LightCoral }, cards.Select(c => c.BackgroundColor));

        await host.GoTo("//BalancesPage");
        // The page is left first and then reopened with AccountTypeDescription "Sick", which
        // narrows it to the single Sick leave, id 8001.
        await host.GoTo("//BenefitsHistoryPage", new Dictionary<string, object> { ["AccountTypeDescription"] = "Sick" });
        list = await History(host, items => items.Count == 1);
        Assert.Equal(8001, ((IList<BenefitHistorySummary>)list.ItemsSource).Single().LeaveId);
    }

    [Fact]
    public async Task CancellingASubmittedLeaveToastsTheServersMessage()
    {
        var server = TestApp.Server;
        using var host = await TestApp.StartSignedIn();
        await host.GoTo("//BenefitsHistoryPage");
        var list = await History(host, items => items.Count > 0);
        // The queued answer picks the cancel action from the prompt raised by selecting the
        // Submitted leave.
        host.AlertAnswers.Enqueue("Cancel Leave Request");
        await host.Select(list, ((IList<BenefitHistorySummary>)list.ItemsSource).Single(l => l.Status == "Submitted"));
        await host.WaitFor(() => host.Toasts.Contains("Leave request cancelled"), what: "the toast");
        // Waits for a reload that shows leave 8003 as Cancelled, then confirms the server stored
        // the same status.
        await History(host, items => items.Single(l => l.LeaveId == 8003).Status == "Cancelled");
        Assert.Equal("Cancelled", (string?)Leave(server, 8003)["status"]);
    }

    static System.Text.Json.Nodes.JsonObject Leave(MobileApi.ServerState server, long id)
        => MobileApi.Leave.Leaves(server).Single(l => (long)l["id"]! == id);

    /// <summary>The request page filled in: account, start and end date, comment.</summary>
    static async Task FillRequest(PhoneHost host, string account, DateTime start, DateTime end, string comment)
    {
        await host.GoTo("//BenefitsRequestPage");
        await host.WaitForPage<BenefitsRequestPage>();
        // Waits until the picker has its account balances before choosing one by description.
        var picker = await host.WaitFor(() => host.Find<Picker>(p => p.ItemsSource is IList<BalanceSummary> { Count: > 0 }), what: "the accounts");
        await host.Select(picker, ((IList<BalanceSummary>)picker.ItemsSource).Single(b => b.Description == account));
        var dates = PhoneHost.Descendants(host.CurrentPage).OfType<DateField>().ToList();
        // The first DateField is the start and the second is the end; each is set through its
        // inner DatePicker named DateEntry, on the dispatcher.
        await host.Run(() => dates[0].FindByName<DatePicker>("DateEntry").Date = start);
        await host.Run(() => dates[1].FindByName<DatePicker>("DateEntry").Date = end);
        await host.Enter(host.Find<Editor>()!, comment);
        await host.Tap(host.Find<ToolbarItem>(t => t.Text == "Next")!);
    }

    [Fact]
    public async Task RequestingLeaveSubmitsItAndHistoryShowsItSubmitted()
    {
        var server = TestApp.Server;
        // The test runs with "." as the date separator, and it is restored when disposed at the
        // end of the test.
        using var dots = TestApp.DateSeparator(".");
        using var host = await TestApp.StartSignedIn();
        var start = DateTime.Today.AddDays(14);
        await FillRequest(host, "Sick", start, start.AddDays(1), "Checkup");

        var page = await host.WaitForPage<BenefitsRequestSchedulePage>();
        var days = await ListCards.List(host, c => c.ItemsSource is IList<BenefitsRequestDay> { Count: 2 });
        var second = ListCards.Card(days, ((IList<BenefitsRequestDay>)days.ItemsSource)[1]);
        // Two days are offered. The first stays at 8 hours and the second is set to 4, so 12 of
        // the 24 available are selected, leaving 12.
        await host.Enter(PhoneHost.Descendants(second).OfType<Entry>().Single(), "4");
        Assert.Contains("Available: 24 | Selected: 12 | Remaining: 12", string.Join(" | ", PhoneHost.Descendants(page).OfType<Label>().Select(l => l.FormattedText?.ToString() ?? l.Text)));

        await host.Tap(host.Find<ToolbarItem>(t => t.Text == "Submit")!);
        await host.WaitFor(() => host.Alerts.FirstOrDefault(a => a.Title == "Leave Request" && a.Message == "Submitted leave request"), what: "submitted");
        var leave = MobileApi.Leave.Leaves(server).Single(l => (string?)l["comment"] == "Checkup");
        // The server stores each day's hours as entered: 8 and then 4.
        Assert.Equal(new[] { 8d, 4d }, leave["days"]!.AsArray().Select(d => (double)d!["hours"]!));

        await host.GoTo("//BenefitsHistoryPage");
        // Four items: the three existing leaves plus the new Sick request, which is listed first
        // with 12 hours.
        var history = await History(host, items => items.Count == 4);
        Assert.Equal(("Sick", "Submitted", 12d), ((IList<BenefitHistorySummary>)history.ItemsSource).Select(l => (l.AccountDescription, l.Status, l.DurationHours)).First());
    }

    [Fact]
    public async Task HoursAreReadOnlyWhenTheCompanySaysTheyCannotChange()
    {
        var server = TestApp.Server;
        // Appends the flag to the employee's comma-separated punchTypeConfig before start, so the
        // app reads it at sign-in.
        server.Employee(501)!["punchTypeConfig"] = (string)server.Employee(501)!["punchTypeConfig"]! + ",MOBILE_LEAVE_CANNOT_CHANGE_HOURS";
        using var host = await TestApp.StartSignedIn();
        await FillRequest(host, "Vacation", DateTime.Today.AddDays(7), DateTime.Today.AddDays(7), "");
        await host.WaitForPage<BenefitsRequestSchedulePage>();
        var days = await ListCards.List(host, c => c.ItemsSource is IList<BenefitsRequestDay> { Count: 1 });
        Assert.False(ListCards.Card(days, ((IList<BenefitsRequestDay>)days.ItemsSource)[0]).IsEnabled);
    }

    [Fact]
    public async Task AnEndDateBeforeTheStartIsRefused()
    {
        var server = TestApp.Server;
        using var host = await TestApp.StartSignedIn();
        await FillRequest(host, "Vacation", DateTime.Today.AddDays(7), DateTime.Today.AddDays(6), "Oops");
        await host.WaitFor(() => host.Alerts.FirstOrDefault(a => a.Title == "Validation Failed" && a.Message == "End date cannot be before start date"), what: "the refusal");
        Assert.IsType<BenefitsRequestPage>(host.CurrentPage);
        // The refused request never reaches the server, which still holds its three leaves.
        Assert.Equal(3, server.List("leaves").Count);
    }
}
