/*
 * Holds the costing levels shown by the punch costing page, which fills the collection with
 * ReplaceRange and empties it with Clear. It also exposes a bindable selected level and an options
 * collection.
 */
using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.Utility;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Views
{
    public partial class PunchCostingSelectViewModel : BindableObject
    {
        private readonly CostingLevel? _selectedCostingLevel;
        [AutoBindable]
        private CostingLevel? selectedCostingLevel;

        public ObservableRangeCollection<CostingLevel> CostingLevels { get; } = new ObservableRangeCollection<CostingLevel>();
        public ObservableRangeCollection<CostingOption> CostingOptions { get; } = new ObservableRangeCollection<CostingOption>();

        public PunchCostingSelectViewModel()
        {
        }
    }
}
