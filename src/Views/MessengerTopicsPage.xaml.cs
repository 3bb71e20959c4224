using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.ViewModels;

namespace ObsaLia.Views;

public partial class MessengerTopicsPage : ContentPage
{
    private readonly MessageService messageService;

    public MessengerTopicsPage(MessageService messageService)
    {
        this.messageService = messageService;

        InitializeComponent();

        // Set after InitializeComponent, because the named RefreshView does not exist before it.
        TopicsRefreshView.Command = new Command(async () =>
        {
            await LoadTopicSummaries();
            // Clears the pull-to-refresh spinner after loading; LoadTopicSummaries catches its own
            // errors.
            TopicsRefreshView.IsRefreshing = false;
        });

        // Loads on every arrival, so unread counts are current after returning from a
        // conversation.
        NavigatedTo += MessengerTopicsPage_NavigatedTo;
    }

    private async Task LoadTopicSummaries()
    {
        // Disabled while loading so a second refresh cannot start an overlapping load.
        RefreshToolbarItem.IsEnabled = false;

        var viewModel = (MessengerTopicsViewModel)BindingContext;
        viewModel.IsLoading = true;

        try
        {
            var topicSummaries = await messageService.GetMessengerTopicSummariesFromMessageCentersAsync();
            // The view model orders the topics newest first.
            viewModel.LoadTopicSummaries(topicSummaries);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Topics Load Error", $"Failed to load topics: {ex.Message}", "OK");
        }

        viewModel.IsLoading = false;
        RefreshToolbarItem.IsEnabled = true;
    }

    private async void MessengerTopicsPage_NavigatedTo(object? sender, NavigatedToEventArgs e)
    {
        await LoadTopicSummaries();
    }

    private async void RefreshToolbarItem_Clicked(object sender, EventArgs e)
    {
        await LoadTopicSummaries();
    }

    /// <summary>
    /// Clearing the selection at the end fires this handler again with no selection; the empty
    /// check exits that call, and the clear lets the same topic be opened again.
    /// </summary>
    private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!e.CurrentSelection.Any())
        {
            return;
        }

        var topicSummary = (MessengerTopicSummary)e.CurrentSelection[0];

        // The conversation page reads both as long; a topic without an id cannot be opened.
        if (topicSummary.Id is long topicId)
        {
            await Shell.Current.GoToAsync(nameof(MessengerConversationPage), new Dictionary<string, object>
            {
                { "TopicId", topicId },
                { "ConversationId", topicSummary.ConversationId ?? 0 }
            });
        }

        if (sender is CollectionView collectionView)
        {
            collectionView.SelectedItem = null;
        }
    }

    protected override bool OnBackButtonPressed()
    {
        // At the root, back goes to the home group instead of leaving the app.
        if (Navigation.NavigationStack.Count > 1)
        {
            return false;
        }

        Dispatcher.Dispatch(async () =>
        {
            await Shell.Current.GoToAsync("//HomeGroup");
        });
        return true;
    }
}
