/*
 * Holds a loading flag, which starts as true, and the balance summaries that a balances view binds
 * to.
 */
using ObsaLia.Models;
using ObsaLia.Utility;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Views;

public partial class BalancesViewModel : BindableObject
{
    [AutoBindable(DefaultValue = "true")]
    public bool _isLoading;

    public ObservableRangeCollection<BalanceSummary> BalanceSummaries { get; } = new();

}
