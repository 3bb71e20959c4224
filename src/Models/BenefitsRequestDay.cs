using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Models;

/// <summary>
/// One day of a leave request and the hours asked for on it.
/// </summary>
public partial class BenefitsRequestDay : BindableObject
{
    [AutoBindable]
    private readonly DateTime _date;
    [AutoBindable]
    private readonly double _hours;
}
