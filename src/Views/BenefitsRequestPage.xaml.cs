using ObsaLia.Models;
using ObsaLia.Services;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Views;

/// <summary>
/// First step of a leave request: the account, the dates and a comment. The hours per day are
/// chosen on BenefitsRequestSchedulePage.
/// </summary>
public partial class BenefitsRequestPage : ContentPage
{
    private readonly BenefitsService _benefitsService;

    [AutoBindable]
    private readonly BalanceSummary? _selectedBalanceSummary;

    [AutoBindable]
    private readonly DateTime? _startDate;

    [AutoBindable]
    private readonly DateTime? _endDate;

    [AutoBindable(DefaultValue = "\"\"")]
    private readonly string _comment;

    public BenefitsRequestPage(BenefitsService benefitsService)
    {
        _benefitsService = benefitsService;

        InitializeComponent();

        StartDate = DateTime.Today;
        EndDate = DateTime.Today;

        NavigatedTo += BenefitsRequestPage_NavigatedTo;
    }

    /// <summary>
    /// The accounts are the employee's balances, reloaded on every arrival so the available
    /// amounts are current after a request was submitted.
    /// </summary>
    private async Task LoadBalanceSummaries()
    {
        NextToolbarItem.IsEnabled = false;

        try
        {
            // Replacing the picker's items clears its selection, so the account picked before is
            // chosen again from the new list.
            var selectedAccountId = SelectedBalanceSummary?.AccountId;
            var balanceSummaries = await _benefitsService.GetBalanceSummaries() ?? new List<BalanceSummary>();
            AccountPicker.ItemsSource = balanceSummaries;
            SelectedBalanceSummary = balanceSummaries.FirstOrDefault(b => b.AccountId == selectedAccountId);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Balance Summaries Load Error", ex.Message, "OK");
        }

        NextToolbarItem.IsEnabled = true;
    }

    private async void BenefitsRequestPage_NavigatedTo(object? sender, NavigatedToEventArgs e)
    {
        await LoadBalanceSummaries();
    }

    private async void NextToolbarItem_Clicked(object sender, EventArgs e)
    {
        if (SelectedBalanceSummary is null)
        {
            await DisplayAlert("Validation Failed", "Please select an account", "OK");
            return;
        }
        if (StartDate is null || EndDate is null)
        {
            await DisplayAlert("Validation Failed", "Please select a start and an end date", "OK");
            return;
        }
        if (EndDate.Value.Date < StartDate.Value.Date)
        {
            await DisplayAlert("Validation Failed", "End date cannot be before start date", "OK");
            return;
        }

        await Shell.Current.GoToAsync(nameof(BenefitsRequestSchedulePage), new Dictionary<string, object>
        {
            { "BalanceSummary", SelectedBalanceSummary },
            { "StartDate", StartDate.Value.Date },
            { "EndDate", EndDate.Value.Date },
            { "Comment", Comment ?? "" }
        });
    }
}
