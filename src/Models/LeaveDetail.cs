/*
 * Holds one leave's type, start, end and length for display, read from the details part of a
 * schedule-events response.
 */
using static ObsaLia.Api;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Models;

public partial class LeaveDetail : BindableObject
{
    [AutoBindable]
    private readonly string? _accountType;
    [AutoBindable]
    private readonly DateTime? _startDate;
    [AutoBindable]
    private readonly DateTime? _endDate;
    [AutoBindable]
    private readonly double? _durationHours;

    /// <summary>
    /// A response without details leaves every property null.
    /// </summary>
    public LeaveDetail(GetLeaveScheduleEventsResponse response)
    {
        AccountType = response.details?.type;
        StartDate = response.details?.startDate;
        EndDate = response.details?.endDate;
        // Minutes become hours, so 90 gives 1.5, while a null duration or missing details stays
        // null.
        DurationHours = response.details?.durationMinutes / 60d;
    }
}
