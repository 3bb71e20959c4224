/*
 * Turns one costing level detail from the API into bindable properties plus a collection of
 * options, each wrapped as a CostingOption.
 */
using ObsaLia.Utility;
using Maui.BindableProperty.Generator.Core;
using Api = ObsaLia.Api;

namespace ObsaLia.Models;

public partial class CostingLevel : BindableObject
{
    [AutoBindable]
    private readonly int _level;
    [AutoBindable]
    private readonly string _description;
    [AutoBindable]
    private readonly bool _required;
    [AutoBindable]
    private readonly CostingOption? _selectedOption;
    public ObservableRangeCollection<CostingOption> Options { get; } = new();

    public CostingLevel(Api.GetCostingLevelDetailsResponse.CostingLevelDetail detail)
    {
        Level = detail.level;
        Description = detail.description;
        Required = detail.required;
        // ReplaceRange fills Options in one batch. SelectedOption is never set here, so no option
        // is chosen until something assigns it.
        Options.ReplaceRange(detail.options.Select(o => new CostingOption(o)));
    }
}
