/*
 * Shows one schedule period of events and lets the user step between periods and open an event's
 * facility in a map app. Shell navigation can supply a period start and a selected date through
 * query properties. Every load goes through LoadSchedule: showing the page, pull-to-refresh, the
 * refresh toolbar item and the previous, next and now buttons. Tapping an event offers an action
 * sheet and then clears the selection. On the root page, the back button goes to the home route
 * instead of leaving.
 */
using ObsaLia.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using ObsaLia.Models;
using System.Linq;

namespace ObsaLia.Views;

[QueryProperty(nameof(PeriodStartDate), nameof(PeriodStartDate))]
[QueryProperty(nameof(SelectedDate), nameof(SelectedDate))]
public partial class SchedulePage : ContentPage
{
    /// <summary>
    /// Two-way bindable date, also filled from the navigation query; LoadSchedule marks events
    /// whose BusinessDate equals it exactly, time of day included.
    /// </summary>
    public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(nameof(SelectedDate), typeof(DateTime), typeof(SchedulePage), default(DateTime), BindingMode.TwoWay);
    public DateTime SelectedDate
    {
        get => (DateTime)GetValue(SelectedDateProperty);
        set => SetValue(SelectedDateProperty, value);
    }
    /// <summary>
    /// Set only from the navigation query; when it is null, LoadSchedule falls back to the
    /// displayed or session period.
    /// </summary>
    private DateTime? PeriodStartDate { get; set; }
    private readonly AuthenticationService authenticationService;
    private readonly ScheduleService employeeScheduleService;
    private readonly DateTime _selectedDate;

    public SchedulePage(AuthenticationService authenticationService, ScheduleService employeeScheduleService)
    {
        this.authenticationService = authenticationService;
        this.employeeScheduleService = employeeScheduleService;
        InitializeComponent();
        // LoadSchedule shows its own alerts on failure, so IsRefreshing is always cleared
        // afterwards and the spinner stops.
        ScheduleRefreshView.Command = new Command(async () => {
            await LoadSchedule(PeriodStartDate, LoadMode.Default);
            ScheduleRefreshView.IsRefreshing = false;
        });
        // Reloading on every NavigatedTo lets query values from a new navigation take effect.
        this.NavigatedTo += SchedulePage_NavigatedTo;
    }

    private enum LoadMode {
        Default,
        Current,
        Previous,
        Next
    }
    /// <summary>
    /// Previous and Next shift the resolved start by one session period length, Current jumps to
    /// the session's current period, and Default keeps the resolved start; e.g. with a 14-day
    /// period, Next gives start+14 and end start+27.
    /// </summary>
    private async Task LoadSchedule(DateTime? periodStartDate, LoadMode mode = LoadMode.Current)
    {
        // Turned off while loading so the toolbar item cannot start another load, and turned back
        // on at the end whatever the outcome.
        RefreshToolbarItem.IsEnabled = false;
        var viewModel = (ViewModels.ScheduleViewModel)BindingContext;
        viewModel.IsLoading = true;
        var sessionResponse = authenticationService.sessionResponse;
        if (sessionResponse is not null) {
            // Order of fallback: explicit argument, then the period shown now, then the session's
            // current period; the navigation buttons pass null so they step from the period on
            // screen.
            var periodStart = periodStartDate ?? viewModel.PeriodStartDate ?? sessionResponse.currentPeriodStartDate;
            var startDate = mode switch {
                LoadMode.Previous => periodStart.AddDays(-sessionResponse.currentPeriodDuration),
                LoadMode.Next => periodStart.AddDays(sessionResponse.currentPeriodDuration),
                LoadMode.Current => sessionResponse.currentPeriodStartDate,
                LoadMode.Default => periodStart,
                _ => periodStart
            };
            // The end date is inclusive, so a 14-day period ends 13 days after its start.
            var endDate = startDate.AddDays(sessionResponse.currentPeriodDuration - 1);
            try
            {
                var events = await employeeScheduleService.GetScheduleEventsInPeriod(startDate);

                foreach (var e in events) {
                    e.Selected = e.BusinessDate == SelectedDate;
                }

                // The view model changes only after a successful fetch, so a failed load leaves
                // the previous period and events on screen.
                viewModel.ScheduleEvents.ReplaceRange(events);
                viewModel.PeriodStartDate = startDate;
                viewModel.PeriodEndDate = endDate;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Load Failure", $"Failed to load schedule: {ex.Message}", "OK");
            }
        } else {
            await DisplayAlert("Missing Session", $"No session available", "OK");
        }
        viewModel.IsLoading = false;
        RefreshToolbarItem.IsEnabled = true;
    }

    private async void SchedulePage_NavigatedTo(object? sender, NavigatedToEventArgs e)
    {
        await LoadSchedule(PeriodStartDate, LoadMode.Default);
    }

    async void PreviousButton_Clicked(System.Object sender, System.EventArgs e)
    {
        await LoadSchedule(null, LoadMode.Previous);
    }
    async void NextButton_Clicked(System.Object sender, System.EventArgs e)
    {
        await LoadSchedule(null, LoadMode.Next);
    }

    async void NowButton_Clicked(System.Object sender, System.EventArgs e)
    {
        await LoadSchedule(null, LoadMode.Current);
    }

    async void CollectionView_SelectionChanged(System.Object sender, Microsoft.Maui.Controls.SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.Any()) {
            // Single throws if more than one item is selected.
            var selectedScheduleEvent = (ScheduleEvent)e.CurrentSelection.Single();

            var mapActionDescription = "Open Facility in Map Application";
            var cancelActionDescription = "CANCEL";
            var selectedAction = await DisplayActionSheet("Select Action for Schedule Event", cancelActionDescription, null, mapActionDescription);

            // The action sheet result is the chosen button's text, so the choice is found by
            // comparing strings.
            if (selectedAction == mapActionDescription)  {
                if (selectedScheduleEvent.Latitude is not null && selectedScheduleEvent.Longitude is not null) {
                    // Both coordinates were checked for null just above, so the casts to double
                    // succeed.
                    var location = new Location((double)selectedScheduleEvent.Latitude!, (double)selectedScheduleEvent.Longitude!);
                    var options = new MapLaunchOptions { Name = selectedScheduleEvent.Facility };

                    try
                    {
                        await Map.Default.OpenAsync(location, options);
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Map Error", $"Failed to open map: {ex.Message}", "OK");
                    }
                } else {
                    await DisplayAlert("Missing Location", $"{selectedScheduleEvent.Facility} does not have a location set in PriveVio", "OK");
                }
            } else if (selectedAction != cancelActionDescription) {
                await DisplayAlert("Unsupported Action", $"Action \"{selectedAction}\" is not supported", "OK");
            }

            if (sender is CollectionView collectionView) {
                // Clearing the selection lets the same event be tapped again; the change event
                // this fires has an empty selection, which the Any check skips.
                collectionView.SelectedItem = null;
            }
        }
    }

    private async void RefreshToolbarItem_Clicked(object sender, EventArgs e)
    {
        await LoadSchedule(PeriodStartDate, LoadMode.Default);
    }
    protected override bool OnBackButtonPressed()
    {
        // Returning false leaves back navigation to the framework when there is a page to pop.
        if (Navigation.NavigationStack.Count > 1)
        {
            return false; // Allow default back navigation
        }

        // The Shell route change is dispatched, and returning true tells the framework the back
        // press has been handled.
        Dispatcher.Dispatch(async () =>
        {
            await Shell.Current.GoToAsync("//HomeGroup");
        });
        return true;
    }
}
