/*
 * Shows the options of a costing level that Shell navigation passes in as the "CostingLevel" query
 * value, and lets the user pick one. The level is copied into the view model, which lists its
 * options and titles the page. Tapping an option stores it on that level, navigates back, and then
 * clears the list's selection.
 */
using ObsaLia.Models;
using ObsaLia.Utility;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Views;

[QueryProperty(nameof(CostingLevel), "CostingLevel")]
public partial class PunchCostingSelectCenterPage : ContentPage
{
    public PunchCostingSelectCenterViewModel DefaultViewModel { get; } = new();
    
    /// <summary>
    /// The generated bindable property calls OnCostingLevelChanged whenever the query value is
    /// assigned.
    /// </summary>
    [AutoBindable(OnChanged = nameof(OnCostingLevelChanged))]
    private readonly CostingLevel _costingLevel;

    public PunchCostingSelectCenterPage()
    {
        InitializeComponent();
    }

    private void OnCostingLevelChanged(CostingLevel? costingLevel)
    {
        DefaultViewModel.SelectedCostingLevel = costingLevel;

        if (costingLevel != null)
        {
            DefaultViewModel.CostingOptions.ReplaceRange(costingLevel.Options);
            Title = "Select " + costingLevel.Description;
        }
        else
        {
            DefaultViewModel.CostingOptions.Clear();
        }
    }

    private async void CostingOptionCollectionView_SelectionChanged(object? sender,
        SelectionChangedEventArgs e)
    {
        // Setting SelectedItem to null at the end raises this event again with an empty selection,
        // which returns here.
        if (e.CurrentSelection.Any() == false)
        {
            return;
        }
        
        var costingOption = (CostingOption) e.CurrentSelection[0]!;

        if (DefaultViewModel.SelectedCostingLevel is not null)
        {
            // The choice is stored on the level object itself rather than returned through
            // navigation.
            DefaultViewModel.SelectedCostingLevel.SelectedOption = costingOption;
        }
        
        await Shell.Current.GoToAsync("..");

        // Clearing the selection lets the same option be tapped again later.
        if (sender is CollectionView collectionView)
        {
            collectionView.SelectedItem = null;
        }
    }
}

public partial class PunchCostingSelectCenterViewModel : BindableObject
{
    [AutoBindable]
    private readonly CostingLevel _selectedCostingLevel;

    public ObservableRangeCollection<CostingOption> CostingOptions { get; } = new();
}
