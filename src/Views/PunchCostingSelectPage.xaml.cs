/*
 * Code-behind for a page that lets the user pick costing options per level before submitting a
 * punch. Shell query parameters set the punch type, location and costing levels; the
 * costing-levels change handler copies the levels into the view model's collection, which the list
 * binds to. Tapping a level either opens another page to choose an option or clears the current
 * choice. Submit checks required levels, packs the chosen option ids into a fixed array and sends
 * them through the timecard service.
 */
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Views;
using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.Utility;
using ObsaLia.Utility.Extensions;
using Maui.BindableProperty.Generator.Core;
using Microsoft.Maui.Devices.Sensors;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace ObsaLia.Views
{
    [QueryProperty(nameof(PunchType), nameof(PunchType))]
    [QueryProperty(nameof(Location), nameof(Location))]
    [QueryProperty(nameof(CostingLevels), nameof(CostingLevels))]
    public partial class PunchCostingSelectPage : ContentPage
    {
        private readonly string _punchType;
        private readonly Location _location;
        private readonly List<CostingLevel> _costingLevels;
        private readonly TimecardService _timecardService;
        public PunchCostingSelectViewModel DefaultViewModel { get; } = new PunchCostingSelectViewModel();

        public PunchCostingSelectPage(TimecardService timecardService)
        {
            _timecardService = timecardService;
            InitializeComponent();
            // The item template is built in code, so it is set after InitializeComponent has
            // created the collection view.
            CostingLevelCollectionView.ItemTemplate(new DataTemplate(GetCollectionViewItemTemplate));
        }

        /// <summary>
        /// Column 0 holds two overlapping labels: one is visible only for optional levels, the
        /// other only for required levels and adds a red asterisk. Column 1 shows the selected
        /// option's description and is hidden while no option is selected.
        /// </summary>
        private static View GetCollectionViewItemTemplate() => new Border
        {
            Padding = 5,
            Content = new Grid
            {
                ColumnDefinitions = Columns.Define(Star, Star),
                Children = {
                    new Label()
                        .Bind(Label.TextProperty, nameof(CostingLevel.Description))
                        .FontSize(24)
                        .Bind(IsVisibleProperty, nameof(CostingLevel.Required), converter: new InvertedBoolConverter())
                        .Column(0),
                    new Label()
                        .FormattedText(new Span().Bind(Span.TextProperty, nameof(CostingLevel.Description)),
                            new Span().Text(" *").TextColor(Colors.Red))
                        .FontSize(24)
                        .Bind(IsVisibleProperty, nameof(CostingLevel.Required))
                        .Column(0),
                    new Label().CenterVertical()
                        .Bind(Label.TextProperty, $"{nameof(CostingLevel.SelectedOption)}.{nameof(CostingOption.Description)}", fallbackValue: "N/A")
                        .FontSize(20)
                        .Bind(IsVisibleProperty, nameof(CostingLevel.SelectedOption), converter: new IsNotNullConverter())
                        .Column(1)
                }
            }
        };

        /// <summary>
        /// Runs through the generated property whenever the CostingLevels query parameter is set.
        /// Levels without any options are dropped, so the list shows only levels the user can
        /// actually choose from.
        /// </summary>
        public void OnCostingLevelsChanged(List<CostingLevel>? costingLevels)
        {
            if (costingLevels != null)
            {
                DefaultViewModel.CostingLevels.ReplaceRange(costingLevels.Where(cl => cl.Options.Any()));
            }
            else
            {
                DefaultViewModel.CostingLevels.Clear();
            }
        }

        private async void CostingLevelCollectionView_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (!e.CurrentSelection.Any())
            {
                return;
            }

            var selectedCostingLevel = (CostingLevel?)e.CurrentSelection[0];
            if (selectedCostingLevel!.Options.Any())
            {
                var actionOptions = new List<string>();
                const string changeActionDescription = "Change Selection";
                const string removeActionDescription = "Remove Selection";
                const string cancelAction = "CANCEL";

                if (selectedCostingLevel.Options.Any())
                {
                    actionOptions.Add(changeActionDescription);
                }

                if (selectedCostingLevel.SelectedOption is not null && !selectedCostingLevel.Required)
                {
                    actionOptions.Add(removeActionDescription);
                }

                string? action = null;
                // A single entry can only be "Change Selection", because "Remove Selection" is
                // added only after it.
                if (actionOptions.Count == 1)
                {
                    // If only user option is to change the selected option then skip the actionsheet
                    action = actionOptions[0];
                }
                else if (actionOptions.Count > 1)
                {
                    // Choosing the cancel button returns "CANCEL", which matches neither action,
                    // so nothing changes.
                    action = await DisplayActionSheet($"Select {selectedCostingLevel!.Description} Action", cancelAction, null, actionOptions.ToArray());
                }
                
                if (action != null)
                {
                    if (action == changeActionDescription)
                    {
                        // The same CostingLevel instance is passed to the next page under the key
                        // "CostingLevel".
                        await Shell.Current.GoToAsync("/PunchCostingSelectCenterPage", new Dictionary<string, object>
                        {
                            { "CostingLevel", selectedCostingLevel! }
                        });
                    }
                    else if (action == removeActionDescription)
                    {
                        selectedCostingLevel!.SelectedOption = null;
                    }
                }
            }
            else
            {
                await DisplayAlert("No Costing Options", $"There are currently no {selectedCostingLevel!.Description} options to select so you may leave this blank", "OK");
            }

            if (sender is CollectionView costingLevelsCollectionView)
            {
                // Clearing the selection lets the user tap the same level again and still raise
                // SelectionChanged.
                costingLevelsCollectionView.SelectedItem = null;
            }
        }

        private async void SubmitButton_Clicked(object? sender, EventArgs e)
        {
            if (PunchType is null)
            {
                return;
            }

            // Levels without options are never counted as missing, even when they are marked
            // required.
            var missingRequiredLevels = DefaultViewModel.CostingLevels
                .Where(cl => cl.Required && cl.Options.Any() && cl.SelectedOption is null);
            if (missingRequiredLevels.Any())
            {
                await DisplayAlert("Must Select Required Levels", "Levels that are required (marked with a red asterisk) must be selected to submit a punch", "OK");
                return;
            }
            
            // The button stays disabled until the page has navigated back, so repeated taps cannot
            // send the same punch twice.
            SubmitButton.IsEnabled = false;
            var selectedCostingIds = new long[8];
            foreach (var costingLevel in DefaultViewModel.CostingLevels)
            {
                // Level 7 goes to slot 7 and every other level goes to slot Level - 1. For
                // example, level 3 writes to index 2.
                var index = costingLevel.Level == 7
                    ? costingLevel.Level
                    : costingLevel.Level - 1;
                // Levels with no selection, and levels that were filtered out, leave 0 in their
                // slot.
                selectedCostingIds[index] = costingLevel.SelectedOption?.Id ?? 0;
            }

            var punchPopup = Common.GetLoadingPopup("Submitting punch...", false);
            this.ShowPopup(punchPopup);
            try
            {
                var punchTime = await _timecardService.SubmitPunchWithCosting(PunchType, Location, selectedCostingIds);
                punchPopup.Close();
                await DisplayAlert("Punch Succeeded", $"Punch {PunchType.ToLower()} at {punchTime:t} on {punchTime:d} succeeded", "OK");
            }
            catch (Exception ex)
            {
                punchPopup.Close();
                await DisplayAlert("Submit Punch W/ Costing Error", ex.Message, "OK");
            }

            // Navigates back whether the submission succeeded or failed, after the alert has been
            // dismissed.
            await Shell.Current.GoToAsync("..");
            SubmitButton.IsEnabled = true;
        }

        /// <summary>
        /// The generator turns these fields into bindable properties, and Shell fills them from the
        /// query parameters named on the class.
        /// </summary>
        [AutoBindable]
        private string? punchType;
        [AutoBindable]
        private Location? location;
        [AutoBindable(OnChanged = nameof(OnCostingLevelsChanged))]
        private List<CostingLevel>? costingLevels;
    }
}
