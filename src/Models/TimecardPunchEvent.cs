/*
 * Maps one day's punch-pair event from the API into a bindable model and derives flags for missing
 * in or out punches on past scheduled days. FromExternal fills the properties generated from the
 * AutoBindable fields, and the flags read those properties.
 */
using CommunityToolkit.Maui;
using Maui.BindableProperty.Generator.Core;
using Microsoft.Maui.Controls;
using Api = ObsaLia.Api;

namespace ObsaLia.Models;

public partial class TimecardPunchEvent : BindableObject
{
    /// <summary>
    /// A null date never counts as past, and neither does today's UTC date.
    /// </summary>
    public bool IsInPast => CalendarDate.HasValue && CalendarDate.Value < DateTime.UtcNow.Date;

    /// <summary>
    /// The comparison with true makes a null HasSchedules act as false, so such days are never
    /// flagged.
    /// </summary>
    public bool MissingInPunch =>
        IsInPast &&
        HasSchedules == true && 
        string.IsNullOrEmpty(StartTime);

    public bool MissingOutPunch =>
        IsInPast &&
        HasSchedules == true &&
        string.IsNullOrEmpty(EndTime);

    public bool MissingPunch => MissingInPunch || MissingOutPunch;

    public static TimecardPunchEvent FromExternal(Api.GetPunchPairsResponse.Event _event)
    {
        return new TimecardPunchEvent
        {
            CalendarDate = _event.calendarDate,
            StartTime = _event.startTimeStr,
            EndTime = _event.endTimeStr,
            HasSchedules = _event.schedules.Any(s => s.offDay == 'N'),
            PayCode = string.Join(
                " + ",
                _event.timeRecords
                    .Where(tr => !string.IsNullOrEmpty(tr.hourString))
                    .Select(
                        tr => !string.IsNullOrEmpty(tr.description) ?
                            $"{tr.hourString} [{tr.description}]" :
                            $"{tr.hourString}")),
            ShiftSchedule = string.Join(
                ", ",
                _event.schedules
                    .Where(s => !string.IsNullOrEmpty(s.schedule))
                    .Select(s => s.schedule)),
            DurationAdjusted = double.TryParse(_event.durationMinutesAdjustedStr, out var minutes) ? minutes : 0,
            TotalDollars = _event.totalDollarStr
        };
    }

    [AutoBindable]
    private readonly DateTime? _calendarDate;

    [AutoBindable]
    private readonly string? _startTime;

    [AutoBindable]
    private readonly string? _endTime;

    [AutoBindable]
    private readonly bool? _hasSchedules;

    [AutoBindable]
    private readonly string? _payCode;

    [AutoBindable]
    private readonly string? _shiftSchedule;

    [AutoBindable]
    private readonly double? _durationAdjusted;

    [AutoBindable]
    private readonly string? _totalDollars;
}
