/*
 * Builds list cards the way the phone draws them and reads their visible text, then checks an
 * employee's pending profile change and an approver's task list, review, approval and denial. A
 * change is made on one signed-in host that is disposed, and an approver host then starts against
 * the same server state, so each flow spans two users. Assertions compare both what the cards show
 * and what the server stored afterwards.
 */
using System.Text.Json.Nodes;
using MobileApi;
using ObsaLia.Host;
using ObsaLia.Models;
using ObsaLia.Views;

namespace ObsaLia.Tests;

/// <summary>
/// A list's card as the phone draws it: the list's own item template, bound to the item and placed in the
/// list; read as the text of its visible labels.
/// </summary>
static class ListCards
{
    /// <summary>
    /// Each call creates a fresh card from the template rather than reading one of the list's own
    /// cells.
    /// </summary>
    public static View Card(CollectionView list, object item)
    {
        var view = (View)list.ItemTemplate.CreateContent();
        view.BindingContext = item;
        view.Parent = list;
        return view;
    }

    /// <summary>
    /// Joins the card's shown labels with " | ", using formatted text when a label has it and plain
    /// text otherwise.
    /// </summary>
    public static string Text(View card)
        => string.Join(" | ", PhoneHost.Descendants(card).OfType<Label>().Where(l => Shown(l, card)).Select(l => l.FormattedText?.ToString() ?? l.Text));

    /// <summary>
    /// The climb stops at the card, so only visibility inside the card counts, not that of the list
    /// or page around it.
    /// </summary>
    static bool Shown(VisualElement e, View card) => e.IsVisible && (e == card || e.Parent is not VisualElement parent || Shown(parent, card));

    public static async Task<CollectionView> List(PhoneHost host, Func<CollectionView, bool> filled)
        => await host.WaitFor(() => host.Find<CollectionView>(c => filled(c)), what: "the list");
}

// Workflow: an employee's own pending changes, and the approver's tasks, review, approve and deny.
public class WorkflowTests
{
    [Fact]
    public async Task PendingChangesListTheirFieldsOldAndNew()
    {
        _ = TestApp.Server;
        using var host = await TestApp.StartSignedIn();
        await ProfileTests.RequestCellPhoneChange(host, "5550001111");
        // The first grid with a gesture recognizer is the one whose tap opens the change list
        // page.
        await host.Tap(host.Find<Grid>(g => g.GestureRecognizers.Count > 0)!);
        await host.WaitForPage<WorkflowChangePage>();
        // Waits for the list to fill; it must hold exactly one summary, the new change.
        var list = await ListCards.List(host, c => c.ItemsSource is IList<WorkflowChangeSummary> { Count: > 0 });
        var summary = ((IList<WorkflowChangeSummary>)list.ItemsSource).Single();
        Assert.Equal("Change Employee | # of Fields Modified: 1", ListCards.Text(ListCards.Card(list, summary)));

        await host.Select(list, summary);
        await host.WaitForPage<WorkflowChangeDetailPage>();
        var fields = await ListCards.List(host, c => c.ItemsSource is IList<WorkflowChange> { Count: > 0 });
        Assert.Equal("Cell Phone Number | Old: 5551234567 | New: 5550001111", ListCards.Text(ListCards.Card(fields, ((IList<WorkflowChange>)fields.ItemsSource).Single())));
    }

    /// <summary>Jane Doe asks for a new cell phone through her profile editor; the server's pending change.</summary>
    static async Task<JsonObject> PendingCellPhoneChange(ServerState server)
    {
        // The employee's host is disposed before returning, leaving the change only on the server.
        using (var employee = await TestApp.StartSignedIn())
        {
            await ProfileTests.RequestCellPhoneChange(employee, "5550001111");
        }
        return server.List("changes").Single()!.AsObject();
    }

    /// <summary>
    /// Signs in as the approving user.
    /// </summary>
    static Task<PhoneHost> Approver() => TestApp.StartSignedIn(username: "msmith", pin: "4321");

    static async Task<CollectionView> Tasks(PhoneHost host)
    {
        await host.GoTo("//WorkflowTaskPage");
        await host.WaitForPage<WorkflowTaskPage>();
        return await ListCards.List(host, c => c.ItemsSource is IList<WorkflowTask> { Count: > 0 });
    }

    [Fact]
    public async Task ApproverSeesTasksNewestFirstWithACardPerType()
    {
        var change = await PendingCellPhoneChange(TestApp.Server);
        using var host = await Approver();
        var list = await Tasks(host);
        var tasks = (IList<WorkflowTask>)list.ItemsSource;
        // Newest first: the new change's workflow id comes before the older task 8003.
        Assert.Equal(new long?[] { (long)change["workflowId"]!, 8003 }, tasks.Select(t => t.Id));
        var (changeCard, leaveCard) = (ListCards.Card(list, tasks[0]), ListCards.Card(list, tasks[1]));
        static string Icon(View card) => PhoneHost.Descendants(card).OfType<Views.Component.AppThemeIconImage>().Single(i => i.IsVisible).Glyph;
        // Each task type shows its own icon glyph, so the two cards' visible icons differ.
        Assert.Equal(("\uF017", "\uF007"), (Icon(leaveCard), Icon(changeCard)));
        Assert.Equal($"#8003: Jane Doe | Task Type: Leave Request | Action Type: Vacation | Details: North Clinic | Created By: Jane Doe | Created At: {new DateTime(2026, 12, 5, 10, 15, 0)}", ListCards.Text(leaveCard));
        // The change card adds an Effective As Of line with today's short date, which the leave
        // card lacks.
        Assert.Equal($"#{change["workflowItemId"]}: Jane Doe | Task Type: Change Employee | Action Type: Personal Details | Details: North Clinic | Created By: Jane Doe | Created At: {DateTime.Parse((string)change["createdDate"]!)} | Effective As Of: {DateTime.Today:d}", ListCards.Text(changeCard));
    }

    static async Task<WorkflowTaskReviewPage> Review(PhoneHost host, CollectionView list, long id, Func<WorkflowTaskReviewViewModel, bool> loaded)
    {
        // Opens the task with the given id and waits until loaded reports its details are in,
        // since they load after the page appears.
        await host.Select(list, ((IList<WorkflowTask>)list.ItemsSource).Single(t => t.Id == id));
        var page = await host.WaitForPage<WorkflowTaskReviewPage>();
        await host.WaitFor(() => loaded(page.DefaultViewModel), what: "the task's details");
        return page;
    }

    /// <summary>
    /// Unlike ListCards.Shown, only the label's direct parent is checked for visibility.
    /// </summary>
    static string Shown(WorkflowTaskReviewPage page)
        => string.Join(" | ", PhoneHost.Descendants(page).OfType<Label>().Where(l => l.IsVisible && l.Parent is VisualElement { IsVisible: true }).Select(l => l.FormattedText?.ToString() ?? l.Text));

    [Fact]
    public async Task ApprovingAChangeAppliesItToTheProfile()
    {
        var server = TestApp.Server;
        var change = await PendingCellPhoneChange(server);
        using var host = await Approver();
        var list = await Tasks(host);
        var page = await Review(host, list, (long)change["workflowId"]!, vm => vm.WorkflowChanges.Count > 0);
        var fields = page.FindByName<CollectionView>("CollectionView");
        Assert.Equal("Cell Phone Number | Old: 5551234567 | New: 5550001111", ListCards.Text(ListCards.Card(fields, page.DefaultViewModel.WorkflowChanges.Single())));

        await host.Tap(host.Find<Button>(b => b.Text == "Accept")!);
        // The alert's message is the one the server sent back for the approval.
        await host.WaitFor(() => host.Alerts.FirstOrDefault(a => a.Title == "Change Approved" && a.Message == "Change approved"), what: "the server's message");
        await host.WaitForPage<WorkflowTaskPage>();
        // The same list instance is re-checked; after approval only task 8003 remains.
        await host.WaitFor(() => list.ItemsSource is IList<WorkflowTask> { Count: 1 } tasks && tasks[0].Id == 8003, what: "the task gone");
        // The server applied the change to the employee record and dropped the pending change.
        Assert.Equal("5550001111", (string?)server.Employee(501)!["cellPhone"]);
        Assert.Empty(server.List("changes"));
    }

    [Fact]
    public async Task DenyingALeaveMakesItDisapprovedInTheEmployeesHistory()
    {
        _ = TestApp.Server;
        using (var host = await Approver())
        {
            var list = await Tasks(host);
            var page = await Review(host, list, 8003, vm => vm.LeaveScheduleEvents.Count > 0);
            // The summary's 12.0 hours are the two days' 8.0 and 4.0 added together.
            Assert.Contains($"Type: Vacation | Period: {new DateTime(2027, 1, 4):d} - {new DateTime(2027, 1, 5):d} | Total Hours: 12.0", Shown(page));
            var days = page.FindByName<CollectionView>("CollectionView");
            Assert.Equal(
                new[] { $"{new DateTime(2027, 1, 4):d} (Mon) | Hours: 8.0", $"{new DateTime(2027, 1, 5):d} (Tue) | Hours: 4.0" },
                page.DefaultViewModel.LeaveScheduleEvents.Select(d => ListCards.Text(ListCards.Card(days, d))));

            await host.Tap(host.Find<Button>(b => b.Text == "Deny")!);
            await host.WaitFor(() => host.Alerts.FirstOrDefault(a => a.Title == "Change Denied" && a.Message == "Leave request denied"), what: "the server's message");
            // The list becomes empty once the denied task leaves it.
            await host.WaitFor(() => list.ItemsSource is IList<WorkflowTask> { Count: 0 }, what: "the task gone");
        }

        // A new host signed in as the employee must show the denied leave as Disapproved in
        // benefits history.
        using var employee = await TestApp.StartSignedIn();
        await employee.GoTo("//BenefitsHistoryPage");
        var history = await ListCards.List(employee, c => c.ItemsSource is IList<BenefitHistorySummary> { Count: > 0 });
        Assert.Equal("Disapproved", ((IList<BenefitHistorySummary>)history.ItemsSource).Single(l => l.LeaveId == 8003).Status);
    }
}
