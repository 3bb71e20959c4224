/*
 * Holds one day of scheduled leave, with its minutes shown as hours.
 */
using static ObsaLia.Api;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Models;

public partial class LeaveScheduleEvent : BindableObject
{
    [AutoBindable]
    private readonly DateTime _businessDate;
    [AutoBindable]
    private readonly double _totalHours;

    public LeaveScheduleEvent(GetLeaveScheduleEventsResponse.Event scheduleEvent)
    {
        BusinessDate = scheduleEvent.businessDate;
        // Dividing by 60d keeps fractions, so 45 minutes gives 0.75 rather than 0.
        TotalHours = scheduleEvent.totalMinutes / 60d;
    }
}
