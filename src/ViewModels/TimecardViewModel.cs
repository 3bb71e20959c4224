using ObsaLia.Models;
using ObsaLia.Utility;

namespace ObsaLia.ViewModels;

public partial class TimecardViewModel : BindableObject
{
    [AutoBindable(DefaultValue = "true")] private readonly bool _isLoading;
    /// <summary>
    /// Null while loading, so neither the missing nor the all-good header colour applies.
    /// </summary>
    [AutoBindable] private readonly bool? _isMissingPunches;
    [AutoBindable(DefaultValue = "string.Empty")] private readonly string _missingPunchMessage;
    /// <summary>
    /// The period on screen; null until the first load.
    /// </summary>
    [AutoBindable] private readonly DateTime? _periodStartDate;
    [AutoBindable] private readonly DateTime? _periodEndDate;
    [AutoBindable] private readonly int _missingPunchCount;
    [AutoBindable] private readonly double _totalHours;
    /// <summary>
    /// Null shows the hours total instead of the dollar total.
    /// </summary>
    [AutoBindable] private readonly string? _totalDollars;
    /// <summary>
    /// One entry per calendar day, refilled with ReplaceRange on each load.
    /// </summary>
    public ObservableRangeCollection<TimecardPunchEvent> TimecardEvents { get; } = new();
}
