/*
 * Shows the user's benefit history in a pull-to-refresh list, loaded from the benefits service,
 * filtered by an optional account description passed in as a navigation query property, and sorted
 * by descending LeaveId. Every reload goes through the RefreshView: appearing, the toolbar button,
 * a theme change and a successful cancel each set IsRefreshing to true, which runs the refresh
 * command. Each row's background is picked by style triggers that combine the page's
 * CurrentAppTheme with the item's Status. Tapping a submitted request offers to cancel it through
 * the service, then reloads the list and clears the selection.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Markup;

using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.Utility;
using ObsaLia.Views.Component;
using Maui.BindableProperty.Generator.Core;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace ObsaLia.Views;

public class BenefitsHistoryViewModel : BindableObject
{
    public ObservableRangeCollection<BenefitHistorySummary> BenefitHistorySummaries { get; } = new();
}

[QueryProperty(nameof(AccountTypeDescription), nameof(AccountTypeDescription))]
public partial class BenefitsHistoryPage : ContentPage
{
    private readonly BenefitsService _benefitsService;

    [AutoBindable]
    private readonly string? _accountTypeDescription;

    [AutoBindable]
    private readonly AppTheme _currentAppTheme;

    public BenefitsHistoryViewModel DefaultViewModel { get; } = new();

    public BenefitsHistoryPage(BenefitsService benefitsService)
    {
        _benefitsService = benefitsService;

        InitializeComponent();

        // The template factory runs for each item, so every row gets its own Border and its own
        // Style.
        CollectionView.ItemTemplate(new DataTemplate(GetCollectionViewItemTemplate));

        // RefreshView runs this command when IsRefreshing becomes true, so the command must set it
        // back to false or the spinner would stay on screen.
        RefreshView.Command = new Command(async () =>
        {
            await LoadHistorySummaries();
            RefreshView.IsRefreshing = false;
        });

        Appearing += BenefitsHistoryPage_Appearing;

        if (Application.Current is not null)
        {
            // Updating CurrentAppTheme makes the row triggers pick colours again, and the list is
            // then reloaded.
            Application.Current.RequestedThemeChanged += (s, e) =>
            {
                CurrentAppTheme = e.RequestedTheme;
                RefreshView.IsRefreshing = true;
            };
        }

        // Falls back to the light theme when there is no current application.
        CurrentAppTheme = Application.Current?.PlatformAppTheme ?? AppTheme.Light;
    }

    private async Task LoadHistorySummaries()
    {
        // The toolbar button is off while loading so that loads do not overlap. It comes back on
        // after an error too, because the catch shows an alert and does not rethrow.
        RefreshToolbarItem.IsEnabled = false;

        try
        {
            // A null description keeps every summary; otherwise only exact matches stay, so
            // "Vacation" keeps only summaries whose AccountDescription is "Vacation".
            IEnumerable<BenefitHistorySummary> benefitHistorySummaries = (await _benefitsService.GetHistorySummaries()).Where(s => AccountTypeDescription == null || s.AccountDescription == AccountTypeDescription);

            // ReplaceRange swaps the whole list contents at once, so old items from an earlier
            // load never remain.
            DefaultViewModel.BenefitHistorySummaries.ReplaceRange(benefitHistorySummaries.OrderByDescending(bhs => bhs.LeaveId));
        }
        catch (Exception ex)
        {
            await DisplayAlert("Benefit History Load Error", ex.Message, "OK");
        }

        RefreshToolbarItem.IsEnabled = true;
    }

    private IView GetCollectionViewItemTemplate()
    {
        // A trigger applies only when both conditions match: the page's theme and the item's
        // Status. It then sets the Border's background colour.
        void AddBackgroundMultiTriggerToStyle(Style style, AppTheme appTheme, string status, Color color)
        {
            MultiTrigger multiTrigger = new(typeof(Border))
            {
                Conditions =
                {
                    new BindingCondition
                    {
                        // A row's binding context is its summary, so the theme has to be read from
                        // the ancestor page through a relative binding.
                        Binding = new Binding("CurrentAppTheme", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(BenefitsHistoryPage))),
                        Value = appTheme
                    },
                    new BindingCondition
                    {
                        Binding = new Binding("Status"),
                        Value = status
                    }
                },
                Setters =
                {
                    new Setter
                    {
                        Property = VisualElement.BackgroundColorProperty,
                        Value = color
                    }
                }
            };
            style.Triggers.Add(multiTrigger);
        }

        Border historyBorder = new()
        {
            Padding = new Thickness(10, 5),
            Content = new Grid
            {
                ColumnDefinitions = Columns.Define(40, Star),
                Children =
                {
                    new AppThemeIconImage
                    {
                        Glyph = "\uf1da", // History
                    },
                    /* column 2 */
                    new VerticalStackLayout
                    {
                        new Label()
                            .Bind(Label.TextProperty, nameof(BenefitHistorySummary.AccountDescription))
                            .FontSize(24)
                            .Bold(),
                        new Label()
                            .FormattedText(
                                new Span()
                                    .Bind(Span.TextProperty, nameof(BenefitHistorySummary.StartDate), stringFormat: "{0:d}"),
                                new Span { Text = " - " },
                                new Span()
                                    .Bind(Span.TextProperty, nameof(BenefitHistorySummary.EndDate), stringFormat: "{0:d}")
                            )
                            .FontSize(18)
                            .Italic(),
                        new Label()
                            .FormattedText(
                                new Span { Text = "Status: " }
                                    .Bold(),
                                new Span()
                                    .Bind(Span.TextProperty, nameof(BenefitHistorySummary.Status))
                            ),
                        new Label()
                            .FormattedText(
                                new Span { Text = "Duration: " }
                                    .Bold(),
                                new Span()
                                    .Bind(Span.TextProperty, nameof(BenefitHistorySummary.DurationHours), stringFormat: "{0:F1}"),
                                new Span { Text = " hours" }
                            )
                    }
                    .Column(1)
                }
            }
        };

        Style style = new(typeof(Border));

        // Three statuses times two themes gives six triggers. Any other status keeps the default
        // background; for example, "Submitted" under the dark theme gets DarkKhaki.
        IList<(string Status, Color LightColor, Color DarkColor)> statusColors = new List<(string Status, Color LightColor, Color DarkColor)>()
        {
            ("Disapproved", Colors.LightCoral, Colors.DarkRed),
            ("Fully Approved", Colors.LightGreen, Colors.DarkGreen),
            ("Submitted", Colors.Khaki, Colors.DarkKhaki),
        };

        foreach ((string Status, Color LightColor, Color DarkColor) in statusColors)
        {
            AddBackgroundMultiTriggerToStyle(style, AppTheme.Light, Status, LightColor);
            AddBackgroundMultiTriggerToStyle(style, AppTheme.Dark, Status, DarkColor);
        }

        return historyBorder.Style(style);
    }

    private void BenefitsHistoryPage_Appearing(object sender, EventArgs e)
    {
        RefreshView.IsRefreshing = true;
    }

    private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Setting SelectedItem to null below raises this event again with an empty selection, and
        // this return ends that second call.
        if (!e.CurrentSelection.Any())
            return;

        // The handler expects exactly one selected item.
        BenefitHistorySummary benefitHistorySummary = (BenefitHistorySummary)e.CurrentSelection.Single();

        List<string> actionsList = new();
        const string cancelLeaveActionDescription = "Cancel Leave Request";
        const string cancelActionDescription = "CANCEL";

        // if it was a submitted leave, then we can cancel it
        if (benefitHistorySummary.Status == "Submitted")
        {
            actionsList.Add(cancelLeaveActionDescription);
        }

        // When no action applies, the selection is cleared so the same row can be tapped again
        // later.
        if (!actionsList.Any())
        {
            if (sender is CollectionView collectionView)
            {
                collectionView.SelectedItem = null;
            }
            return;
        }

        // The action sheet returns the text of the tapped button, so the switch below compares it
        // with the same constants.
        string action = await DisplayActionSheet("Action for Leave Request",
            cancelActionDescription,
            null,
            actionsList.ToArray());

        switch (action)
        {
            case cancelLeaveActionDescription:
                {
                    try
                    {
                        // The service may return a message to show; when it returns null, no toast
                        // appears.
                        string? message = await _benefitsService.CancelLeave(benefitHistorySummary);

                        if (message is not null)
                        {
                            await Toast.Make(message, ToastDuration.Short, 14).Show();
                        }

                        // Reloads the list so that the cancelled request shows its new status.
                        RefreshView.IsRefreshing = true;
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Cancel Leave Error", ex.Message, "OK");
                    }

                    break;
                }
            // The sheet's cancel button and any other result take no action.
            case cancelActionDescription:
            default:
                break;
        }

        // Clears the selection after any action so the row can be selected again.
        if (sender is CollectionView view)
        {
            view.SelectedItem = null;
        }
    }

    private void RefreshToolbarItem_Clicked(object sender, EventArgs e)
    {
        // Starts the same refresh command used by pull-to-refresh.
        RefreshView.IsRefreshing = true;
    }
}
