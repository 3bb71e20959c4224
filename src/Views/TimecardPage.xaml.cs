/*
 * Shows one pay period's punch pairs for the current session and lets the user move between
 * periods. Navigation, pull-to-refresh, the toolbar refresh and the previous, next and now buttons
 * all call LoadPunches. LoadPunches picks a lookup date by mode, fetches the pairs, then writes
 * the period, the missing-punch status and the totals to the TimecardViewModel, which must be the
 * page's BindingContext.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using ObsaLia.Models;
using ObsaLia.ViewModels;
using ObsaLia.Services;

namespace ObsaLia.Views;

[QueryProperty(nameof(PeriodStartDate), nameof(PeriodStartDate))]
public partial class TimecardPage : ContentPage
{
    private readonly AuthenticationService authenticationService;
    private readonly TimecardService timecardService;

    /// <summary>
    /// Filled from the navigation query. When set, it takes precedence over the view model's period
    /// for Default loads.
    /// </summary>
    private DateTime? PeriodStartDate { get; set; }
	public TimecardPage(AuthenticationService authenticationService, TimecardService timecardService)
	{
		this.authenticationService = authenticationService;
		this.timecardService = timecardService;
		InitializeComponent();

		TimecardRefreshView.Command = new Command(async () => 
		{
			await LoadPunches(PeriodStartDate, LoadMode.Default);
			// LoadPunches catches fetch errors, so the spinner is cleared here after both success
			// and a failed fetch.
			TimecardRefreshView.IsRefreshing = false;
        });

        NavigatedTo += TimecardPage_NavigatedTo;
    }

    private async Task LoadPunches(DateTime? periodStartDate, LoadMode mode = LoadMode.Current)
    {
        // Stays disabled until the load ends, so the toolbar cannot start a second load while one
        // is running.
        RefreshToolbarItem.IsEnabled = false;
        var viewModel = (TimecardViewModel)BindingContext;
        viewModel.IsLoading = true;
        viewModel.IsMissingPunches = null;
        viewModel.MissingPunchMessage = "";
        var session = authenticationService.sessionResponse;

        if (session != null)
        {
            // Precedence runs from query parameter, to the period on screen, to the session's
            // current period.
            var startDate = periodStartDate ?? viewModel.PeriodStartDate ?? session.currentPeriodStartDate;

            // With a 14-day period, Previous looks up 14 days before the start and Next 14 days
            // after it. Current ignores the start entirely.
            var dateToLookup = mode switch
            {
                LoadMode.Previous => startDate.AddDays(-session.currentPeriodDuration),
                LoadMode.Next => startDate.AddDays(session.currentPeriodDuration),
                LoadMode.Current => session.currentPeriodStartDate,
                _ => startDate
            };

            try
            {
                // Period bounds come from the service for the lookup date and need not match it.
                var (startOfPeriod, endOfPeriod) = timecardService.GetPeriodDates(dateToLookup);

                // Period dates change only after a successful fetch, so a failed load keeps the
                // period on screen with its punches.
                var punchPairs = await timecardService.GetPunchPairs(dateToLookup, session.currentPeriodDuration);
                viewModel.PeriodStartDate = startOfPeriod;
                viewModel.PeriodEndDate = endOfPeriod;
                viewModel.TimecardEvents.ReplaceRange(punchPairs);

                // Each pair adds one per missing side, so a pair missing both in and out adds 2.
                var missingPunchcount = punchPairs.Select(pe => (pe.MissingInPunch ? 1:0) + (pe.MissingOutPunch ? 1 : 0)).Sum();
                viewModel.IsMissingPunches = missingPunchcount > 0;
                viewModel.MissingPunchCount = missingPunchcount;

                viewModel.MissingPunchMessage = missingPunchcount > 0 ? $"{missingPunchcount} Missing" : "All Good!";

                // Pairs without an adjusted duration count as zero hours.
                viewModel.TotalHours = punchPairs.Any() ? punchPairs.Select(pe => pe.DurationAdjusted ?? 0).Sum() : 0;
                // The dollar total is read from the first pair only, and a "$0.00" string is shown
                // as null.
                viewModel.TotalDollars = punchPairs.Any() && punchPairs.First().TotalDollars != "$0.00" ? punchPairs.First().TotalDollars : null;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Load Failure", "Failed to load punches: " + ex.Message, "OK");
            }
        }
        else
        {
            await DisplayAlert("Missing Session", "No session available", "OK");
        }

        viewModel.IsLoading = false;
        RefreshToolbarItem.IsEnabled = true;
    }

    private async void TimecardPage_NavigatedTo(object? sender, NavigatedToEventArgs e)
    {
        await LoadPunches(PeriodStartDate, LoadMode.Default);
    }

    private async void PreviousButton_Clicked(object sender, EventArgs e)
    {
        await LoadPunches(null, LoadMode.Previous);
    }

    private async void NextButton_Clicked(object sender, EventArgs e)
    {
        await LoadPunches(null, LoadMode.Next);
    }

    private async void NowButton_Clicked(object sender, EventArgs e)
    {
        await LoadPunches(null, LoadMode.Current);
    }

    private async void RefreshToolbarItem_Clicked(object? sender, EventArgs e)
    {
        await LoadPunches(PeriodStartDate, LoadMode.Default);
    }

    enum LoadMode
    {
        Default, Current, Previous, Next
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning false lets default back handling pop the pushed page. At the root, the page
        // goes to the home route instead and returns true to take over the back press.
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
