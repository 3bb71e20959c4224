/*
 * Runs the messenger end to end through PhoneHost: the topics list, a conversation, sending, the
 * topic owner's filter and links in messages. Topics signs in and opens the topics page, and Open
 * selects a topic by subject and waits for its messages, so tests call them in that order. Row
 * builds a list row from the CollectionView's ItemTemplate for a given item and joins the text of
 * its visible labels, so row layout can be checked. Topic reads a "messageCenters" entry from the
 * server to check what the app wrote back.
 */
using System.Text.Json.Nodes;
using MobileApi;
using ObsaLia.Host;
using ObsaLia.ViewModels;
using ObsaLia.Views;

namespace ObsaLia.Tests;

// Messenger: topics, a conversation, sending, the owner's filter and links in messages.
public class MessengerTests
{
    /// <summary>Signs in and opens Messages from the flyout; waits for the topics.</summary>
    static async Task<(PhoneHost host, MessengerTopicsViewModel topics)> Topics(string username = "jdoe", string pin = "1234")
    {
        // The default credentials are the regular employee; the owner test passes the other user's
        // username and PIN.
        var host = await TestApp.StartSignedIn(username: username, pin: pin);
        await host.GoTo("//MessengerTopicsPage");
        var topics = (MessengerTopicsViewModel)(await host.WaitForPage<MessengerTopicsPage>()).BindingContext;
        await host.WaitFor(() => !topics.IsLoading && topics.TopicSummaries.Count > 0, what: "topics");
        return (host, topics);
    }

    /// <summary>Taps the topic and waits for its conversation.</summary>
    static async Task<(MessengerConversationPage page, MessengerConversationViewModel conversation)> Open(PhoneHost host, MessengerTopicsViewModel topics, string subject)
    {
        await host.Select(host.Find<CollectionView>()!, topics.TopicSummaries.Single(t => t.Subject == subject));
        var page = await host.WaitForPage<MessengerConversationPage>();
        var conversation = (MessengerConversationViewModel)page.BindingContext;
        await host.WaitFor(() => !conversation.IsLoading && conversation.Messages.Count > 0, what: "the conversation");
        return (page, conversation);
    }

    /// <summary>A row as the list shows it: the item template made for the item, and the texts of its shown labels.</summary>
    static Task<(View row, string text)> Row(PhoneHost host, object item) => host.Run(() =>
    {
        // Creates a new row from the template and binds it to the item on the host's dispatcher,
        // instead of reading a row the list has realized.
        var row = (View)host.Find<CollectionView>()!.ItemTemplate.CreateContent();
        row.BindingContext = item;
        // A label counts as shown only if neither it nor any ancestor is a VisualElement with
        // IsVisible false; the check recurses up to the root.
        static bool Shown(Element e) => e is not VisualElement { IsVisible: false } && (e.Parent is null || Shown(e.Parent));
        return (row, string.Join(" | ", PhoneHost.Descendants(row).OfType<Label>().Where(Shown).Select(l => l.FormattedText?.ToString() ?? l.Text)));
    });

    static JsonObject Topic(ServerState server, long id) => server.List("messageCenters").Select(t => t!.AsObject()).Single(t => (long)t["id"]! == id);

    [Fact]
    public async Task TopicsListNewestFirstWithLatestMessageAndUnreadCount()
    {
        _ = TestApp.Server;
        var (host, topics) = await Topics();
        using var phone = host;
        Assert.Equal(new[] { "Holiday coverage", "Parking lot closed Friday", "Welcome to the messenger" }, topics.TopicSummaries.Select(t => t.Subject));
        var rows = new List<string>();
        foreach (var topic in topics.TopicSummaries) rows.Add((await Row(host, topic)).text);
        var latest = topics.TopicSummaries[0].LatestMessage.SentDateTime!.Value;
        // The row text is subject, latest message body, sender name with the sent time in general
        // format, and then the unread count.
        Assert.Equal($"Holiday coverage | Thanks Jane, you're on New Year's Day. | Mark Smith {latest:G} | 1", rows[0]);
        Assert.EndsWith("| 1", rows[1]);
        // The sender segment is empty for this topic, and with no unread messages the count is
        // left out entirely.
        Assert.StartsWith("Welcome to the messenger | Questions about your schedule go here. |  ", rows[2]);
        Assert.DoesNotContain("| 0", rows[2]);
    }

    [Fact]
    public async Task OpeningATopicShowsItsConversationAndMarksItRead()
    {
        var server = TestApp.Server;
        var (host, topics) = await Topics();
        using var phone = host;
        var (_, conversation) = await Open(host, topics, "Holiday coverage");
        // This user sees three of the topic's messages, newest first, while the owner in a later
        // test sees all four.
        Assert.Equal(new long?[] { 8014, 8013, 8011 }, conversation.Messages.Select(m => m.Id));
        var own = await Row(host, conversation.Messages[1]);
        var other = await Row(host, conversation.Messages[0]);
        Assert.StartsWith("Jane Doe (North Clinic) | New Year's Day works for me.", own.text);
        Assert.StartsWith("Mark Smith (North Clinic) | Thanks Jane", other.text);
        // The user's own message is indented 50 on the left, and other people's messages are
        // indented 50 on the right.
        Assert.Equal((new Thickness(50, 0, 0, 0), new Thickness(0, 0, 50, 0)), (own.row.Margin, other.row.Margin));
        // The topic counts as read once the viewed entry for oid 501 is a string value.
        await host.WaitFor(() => Topic(server, 801)["viewed"]!["501"]!.GetValueKind() == System.Text.Json.JsonValueKind.String, what: "the topic marked read");

        await host.GoTo("..");
        await host.WaitFor(() => topics.TopicSummaries.FirstOrDefault(t => t.Subject == "Holiday coverage" && t.UnreadMessageCount == 0), what: "no unread left");
        Assert.Equal(1, topics.TopicSummaries.Single(t => t.Subject == "Parking lot closed Friday").UnreadMessageCount);
    }

    [Fact]
    public async Task SendingAMessagePutsItOnTopAndBlankIsNotSent()
    {
        var server = TestApp.Server;
        var (host, topics) = await Topics();
        using var phone = host;
        var (page, conversation) = await Open(host, topics, "Holiday coverage");
        var entry = await host.Run(() => host.Find<Entry>(root: page.FindByName<VerticalStackLayout>("BottomMessageBox"))!);
        var send = await host.Run(() => page.FindByName<Button>("SendButton"));

        await host.Enter(entry, "   ");
        await host.Tap(send);
        // A whitespace-only entry is not sent, so the topic still holds its four messages.
        Assert.Equal(4, Topic(server, 801)["messages"]!.AsArray().Count);

        await host.Enter(entry, "I can do the 2nd as well.");
        await host.Tap(send);
        await host.WaitFor(() => conversation.Messages[0].Body == "I can do the 2nd as well." && entry.Text == "", what: "the message on top and the entry cleared");
        var sent = Topic(server, 801)["messages"]!.AsArray().Last()!;
        // The new message is stored under conversation 901 with the user's oid as sender.
        Assert.Equal((901L, 501L), ((long)sent["conversationId"]!, (long)sent["senderOid"]!));

        await host.GoTo("..");
        await host.WaitFor(() => topics.TopicSummaries.FirstOrDefault(t => t.MessageBody == "I can do the 2nd as well."), what: "the topic's latest message");
    }

    [Fact]
    public async Task OwnerFiltersTheConversationToOneEmployeeAndBack()
    {
        _ = TestApp.Server;
        var (host, topics) = await Topics("msmith", "4321");
        using var phone = host;
        var (page, conversation) = await Open(host, topics, "Holiday coverage");
        var back = await host.Run(() => page.FindByName<Button>("BackButton"));
        // Unfiltered, the owner sees "All" recipients, all four messages, and no Back button.
        Assert.Equal(("All", 4, false), (conversation.RecipientName, conversation.Messages.Count, back.IsVisible));

        // Selecting message 8012 narrows the conversation to that message's employee, leaving
        // messages 8012 and 8011 and showing Back.
        await host.Select(page.FindByName<CollectionView>("MessageCollectionView"), conversation.Messages.Single(m => m.Id == 8012));
        await host.WaitFor(() => conversation.RecipientName == "Lee Park", what: "the filter");
        Assert.Equal(new long?[] { 8012, 8011 }, conversation.Messages.Select(m => m.Id));
        Assert.True(back.IsVisible);

        await host.Tap(back);
        // Back is checked right after the tap, with no wait, so the unfiltered state must be
        // restored at once.
        Assert.Equal(("All", 4, false), (conversation.RecipientName, conversation.Messages.Count, back.IsVisible));
    }

    [Fact]
    public async Task ALinkInAMessageOpensInTheBrowser()
    {
        _ = TestApp.Server;
        var (host, topics) = await Topics();
        using var phone = host;
        var (page, conversation) = await Open(host, topics, "Holiday coverage");
        // A null answer dismisses the first action sheet. The short idle then checks that the
        // dismissal raised no error.
        host.AlertAnswers.Enqueue(null);
        await host.Select(page.FindByName<CollectionView>("MessageCollectionView"), conversation.Messages.Single(m => m.Id == 8011));
        await host.WaitFor(() => host.Alerts.FirstOrDefault(a => a.Kind == "ACTIONSHEET"), what: "the sheet dismissed");
        await host.Idle(TimeSpan.FromMilliseconds(300));
        Assert.Empty(host.Errors);
        await host.Select(page.FindByName<CollectionView>("MessageCollectionView"), conversation.Messages.Single(m => m.Id == 8011));
        // The second selection is expected to open the browser with the link, which is the only
        // button on that sheet.
        var browser = await host.WaitFor(() => host.Requests.FirstOrDefault(r => r.Kind == "Browser"), what: "the browser");
        Assert.Equal("https://intranet.example/holidays", browser.Text);
        Assert.Equal(new[] { "Go To https://intranet.example/holidays" }, host.Alerts.Last(a => a.Kind == "ACTIONSHEET").Buttons);
    }
}
