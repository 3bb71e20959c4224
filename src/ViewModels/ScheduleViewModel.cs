using ObsaLia.Models;
using ObsaLia.Utility;

namespace ObsaLia.ViewModels;

public partial class ScheduleViewModel : BindableObject
{
    [AutoBindable(DefaultValue = "true")] private readonly bool _isLoading;
    /// <summary>
    /// The period on screen; null until the first successful load.
    /// </summary>
    [AutoBindable] private readonly DateTime? _periodStartDate;
    [AutoBindable] private readonly DateTime? _periodEndDate;
    /// <summary>
    /// Refilled with ReplaceRange on each load.
    /// </summary>
    public ObservableRangeCollection<ScheduleEvent> ScheduleEvents { get; } = new();
}
