/*
 * Shows the messages of one topic on a .NET MAUI page. Shell navigation sets TopicId and
 * ConversationId from query parameters, and the page loads messages through MessageService each
 * time it is navigated to or refreshed. Loaded messages go to the view model, which filters them
 * by conversation, and the page shows a back button while a filter is active. Tapping a message
 * offers its links, to open in the system browser, or a filter to that message's conversation.
 * Every handler casts BindingContext to MessengerConversationViewModel, so that context must be
 * set before any event fires.
 */
using CommunityToolkit.Maui.Converters;
using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.ViewModels;
using Maui.BindableProperty.Generator.Core;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaLia.Views;

[QueryProperty(nameof(TopicId), nameof(TopicId))]
[QueryProperty(nameof(ConversationId), nameof(ConversationId))]
public partial class MessengerConversationPage : ContentPage
{
    private readonly MessageService messageService;

    /// <summary>
    /// The generator turns this field into the bindable TopicId property that the query attribute
    /// fills.
    /// </summary>
    [AutoBindable] private readonly long _topicId;

    /// <summary>
    /// When navigation sets a new ConversationId, ConversationIdChanged re-filters messages already
    /// held by the view model.
    /// </summary>
    [AutoBindable(OnChanged = nameof(ConversationIdChanged))] private readonly long _conversationId;
    [AutoBindable] private readonly long? _recipientId;

    public MessengerConversationPage(MessageService messageService)
    {
        this.messageService = messageService;

        InitializeComponent();

        TopMessageBox.IsVisible = false;
        BottomMessageBox.IsVisible = true;

        NavigatedTo += MessengerConversationPage_NavigatedTo;
        Appearing += MessengerConversationPage_Appearing;
        Disappearing += MessengerConversationPage_Disappearing;
    }

    /// <summary>
    /// The loading state set here stays on until LoadMessagesAsync, started by NavigatedTo, clears
    /// it.
    /// </summary>
    private void MessengerConversationPage_Appearing(object sender, EventArgs e)
    {
        ((MessengerConversationViewModel)BindingContext).IsLoading = true;
    }

    /// <summary>
    /// Setting loading on leave means a returning page shows the loading state until the next load
    /// finishes.
    /// </summary>
    private void MessengerConversationPage_Disappearing(object sender, EventArgs e)
    {
        ((MessengerConversationViewModel)BindingContext).IsLoading = true;
    }

    private async Task LoadMessagesAsync(long topicId)
    {
        // Returns when TopicId is 0 or negative, so loading is skipped while TopicId still has its
        // default of 0 before navigation sets it.
        if (topicId <= 0)
            return;

        // Refresh is re-enabled after both success and failure, because the catch below does not
        // rethrow.
        RefreshToolbarItem.IsEnabled = false;

        var viewModel = (MessengerConversationViewModel)BindingContext;
        viewModel.IsLoading = true;

        bool messagesLoaded = false;

        try
        {
            // A ConversationId of 0 or less is sent as null rather than as that number.
            var messages = await messageService.GetMessengerMessagesAsync(topicId, ConversationId > 0 ? ConversationId : null);
            if (messages != null)
            {
                // Passes the view model's own ConversationId, not the page's query value.
                viewModel.LoadMessages(messages.ToList(), viewModel.ConversationId);

                messagesLoaded = true;
            }

            viewModel.IsLoading = false;
        }
        catch (Exception ex)
        {
            viewModel.IsLoading = false;

            await DisplayAlert("Messages Load Error", $"Failed to load messages: {ex.Message}", "OK");
        }

        // The query filter is applied again after every load, even a failed one.
        if (ConversationId > 0)
        {
            FilterMessages(viewModel, ConversationId);
        }

        RefreshToolbarItem.IsEnabled = true;

        // The viewed date is updated only when a non-null message list arrived.
        if (messagesLoaded)
        {
            try
            {
                await messageService.UpdateViewedDate(TopicId);
            }
            catch (Exception ex)
            {
                await DisplayAlert("View Date Update Error",
                    $"Failed to update conversation view date: {ex.Message}", "OK");
            }
        }
    }

    private void FilterMessages(MessengerConversationViewModel viewModel, long? conversationId)
    {
        viewModel.FilterMessages(conversationId);
        // Back button visibility changes only when the view model reports that filtering is
        // possible.
        if (viewModel.CanFilter == true)
        {
            BackButton.IsVisible = viewModel.ConversationId != null;
        }
    }

    private async void MessengerConversationPage_NavigatedTo(object sender, NavigatedToEventArgs e)
    {
        await LoadMessagesAsync(TopicId);
    }

    private async void RefreshToolbarItem_Clicked(object sender, EventArgs e)
    {
        await LoadMessagesAsync(TopicId);
    }

    private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!e.CurrentSelection.Any())
        {
            return;
        }

        // Only the first selected item is used.
        var selectedMessage = (MessengerMessage)e.CurrentSelection[0];
        var viewModel = (MessengerConversationViewModel)BindingContext;

        var filterAction = $"Filter Conversation to: {selectedMessage.FromNameTag}";
        var cancelAction = "CANCEL";

        // Example: a message with urls a and b gives a sheet with "Go To a" and "Go To b", plus
        // the filter label if the message can filter.
        var urls = selectedMessage.GetUrls();

        if (urls.Any())
        {
            // Keys are display labels such as "Go To <url>"; GetUrls gives each url once, so the
            // labels are unique.
            var actionToUrlMap = urls.ToDictionary(url => $"Go To {url}");
            var displayedActions = new List<string>();
            displayedActions.AddRange(actionToUrlMap.Keys);

            if (selectedMessage.CanFilter == true)
            {
                displayedActions.Add(filterAction);
            }

            var action = await DisplayActionSheet(
                "Select Action for Message",
                cancelAction,
                null,
                displayedActions.ToArray());

            string? url;

            // DisplayActionSheet returns the chosen label, so the map turns that label back into
            // its url; a dismissed sheet returns null.
            if (action != null && actionToUrlMap.TryGetValue(action, out url))
            {
                try
                {
                    await Browser.Default.OpenAsync(new Uri(url), BrowserLaunchMode.SystemPreferred);
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Browser Error", $"Could not open browser: {ex.Message}", "OK");
                }
            }
            else if (action == filterAction && selectedMessage.ConversationId.GetValueOrDefault() != 0)
            {
                FilterMessages(viewModel, selectedMessage.ConversationId);
            }
            else if (!string.IsNullOrWhiteSpace(action) && action != cancelAction)
            {
                await DisplayAlert("Action Not Supported", $"Action {action} is not supported :(", "OK");
            }
        }
        else if (selectedMessage.CanFilter == true)
        {
            if (selectedMessage.ConversationId.GetValueOrDefault() != 0)
            {
                FilterMessages(viewModel, selectedMessage.ConversationId);
            }
        }

        // Clearing the selection lets the same message be tapped again, and the resulting
        // empty-selection event is handled by the early return.
        if (sender != null)
        {
            ((CollectionView)sender).SelectedItem = null;
        }
    }

    private void BackButton_Clicked(object sender, EventArgs e)
    {
        var viewModel = (MessengerConversationViewModel)BindingContext;
        // Null removes the conversation filter.
        viewModel.FilterMessages(null);
        BackButton.IsVisible = false;
    }

    private async void SendButton_Clicked(object sender, EventArgs e)
    {
        var viewModel = (MessengerConversationViewModel)BindingContext;
        // Blank bodies and bodies over 2000 characters are ignored without a message.
        if (string.IsNullOrWhiteSpace(viewModel.NewMessageBody) ||
            viewModel.NewMessageBody.Length > 2000)
        {
            return;
        }

        try
        {
            // A positive query ConversationId wins; otherwise the view model's is used. Example: a
            // query value of 0 with a view model value of 7 sends 7.
            await messageService.SendMessageAsync(TopicId,
                (ConversationId > 0) ? ConversationId : viewModel.ConversationId, viewModel.NewMessageBody);
            await LoadMessagesAsync(TopicId);
            // The body is cleared only after send and reload; on a send error the text stays in
            // the box.
            viewModel.NewMessageBody = "";
            MessageCollectionView.ScrollTo(0);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Message Error", ex.Message, "OK");
            return;
        }
    }

    private void ConversationIdChanged(long oldValue, long newValue)
    {
        // Equal values return without re-filtering.
        if (newValue == oldValue)
            return;

        var viewModel = (MessengerConversationViewModel)BindingContext;
        viewModel.FilterMessages(newValue);
    }
}
