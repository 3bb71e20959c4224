/*
 * Copies an API costing option's id and description into bindable properties, for use in a
 * CostingLevel's Options.
 */
using Maui.BindableProperty.Generator.Core;
using Api = ObsaLia.Api;

namespace ObsaLia.Models;

public partial class CostingOption : BindableObject
{
    [AutoBindable]
    private readonly long _id;
    [AutoBindable]
    private readonly string _description;

    public CostingOption(Api.GetCostingLevelDetailsResponse.CostingLevelDetail.Option option)
    {
        Id = option.id;
        Description = option.description;
    }
}
