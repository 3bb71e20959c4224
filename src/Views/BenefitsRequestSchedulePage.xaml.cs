using System.ComponentModel;
using CommunityToolkit.Maui.Views;
using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.Utility;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Views;

/// <summary>
/// Second step of a leave request: the hours for each day between the start and end date chosen
/// on BenefitsRequestPage, then the submission.
/// </summary>
[QueryProperty(nameof(BalanceSummary), nameof(BalanceSummary))]
[QueryProperty(nameof(StartDate), nameof(StartDate))]
[QueryProperty(nameof(EndDate), nameof(EndDate))]
[QueryProperty(nameof(Comment), nameof(Comment))]
public partial class BenefitsRequestSchedulePage : ContentPage
{
    private readonly AuthenticationService _authenticationService;
    private readonly BenefitsService _benefitsService;

    [AutoBindable]
    private readonly BalanceSummary _balanceSummary;

    [AutoBindable]
    private readonly DateTime _startDate;

    [AutoBindable]
    private readonly DateTime _endDate;

    [AutoBindable]
    private readonly string _comment;

    /// <summary>
    /// False when the company does not let employees change the hours of a leave day.
    /// </summary>
    [AutoBindable(DefaultValue = "true")]
    private readonly bool _canChangeHours;

    public BenefitsRequestSchedulePage(AuthenticationService authenticationService, BenefitsService benefitsService)
    {
        _authenticationService = authenticationService;
        _benefitsService = benefitsService;

        InitializeComponent();

        NavigatedTo += BenefitsRequestSchedulePage_NavigatedTo;
    }

    /// <summary>
    /// One day per calendar date from StartDate to EndDate, both included, each starting at the
    /// view model's DefaultHours.
    /// </summary>
    private void LoadDays()
    {
        var viewModel = (BenefitsRequestScheduleViewModel)BindingContext;

        CanChangeHours = _authenticationService.sessionResponse?.GetUserConfig()?.EnableLeaveCannotChangeHours != true;

        foreach (var day in viewModel.BenefitsRequestDays)
        {
            day.PropertyChanged -= BenefitsRequestDay_PropertyChanged;
        }

        var days = new List<BenefitsRequestDay>();
        for (var date = StartDate.Date; date <= EndDate.Date; date = date.AddDays(1))
        {
            var day = new BenefitsRequestDay { Date = date, Hours = viewModel.DefaultHours };
            day.PropertyChanged += BenefitsRequestDay_PropertyChanged;
            days.Add(day);
        }
        viewModel.BenefitsRequestDays.ReplaceRange(days);

        viewModel.AvailableHours = BalanceSummary?.AvailableAmount ?? 0;
        UpdateHours();
    }

    private void UpdateHours()
    {
        var viewModel = (BenefitsRequestScheduleViewModel)BindingContext;
        viewModel.SelectedHours = viewModel.BenefitsRequestDays.Sum(d => d.Hours);
        viewModel.RemainingHours = viewModel.AvailableHours - viewModel.SelectedHours;
    }

    private void BenefitsRequestDay_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(BenefitsRequestDay.Hours))
        {
            UpdateHours();
        }
    }

    private void BenefitsRequestSchedulePage_NavigatedTo(object? sender, NavigatedToEventArgs e)
    {
        LoadDays();
    }

    private async void SubmitToolbarItem_Clicked(object sender, EventArgs e)
    {
        if (BalanceSummary is null)
        {
            return;
        }

        var viewModel = (BenefitsRequestScheduleViewModel)BindingContext;

        var popup = Common.GetLoadingPopup("Submitting...");
        this.ShowPopup(popup);
        SubmitToolbarItem.IsEnabled = false;

        try
        {
            // A null leave id makes this a new request.
            var message = await _benefitsService.SubmitLeave(BalanceSummary, null, StartDate, EndDate, Comment ?? "", viewModel.BenefitsRequestDays.ToList());
            popup.Close();
            await DisplayAlert("Leave Request", message, "OK");
            await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex)
        {
            // The popup is closed on both paths so it never stays over the alert.
            popup.Close();
            await DisplayAlert("Submit Leave Error", ex.Message, "OK");
        }

        SubmitToolbarItem.IsEnabled = true;
    }
}
