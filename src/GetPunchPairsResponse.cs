/*
 * Models a response holding a list of Event entries, each a timesheet row with punch times,
 * numbered ccId and ccDesc slots, time records and schedules. Most members are plain settable
 * values, but a few are computed on each read: a record count as text, a missing-punch flag, and
 * local start and end times built from the UTC values plus an hour offset. These computed members
 * follow any later change to the fields they read.
 */
using System;
using System.Collections.Generic;

namespace ObsaLia
{
    public partial class Api
    {
        public class GetPunchPairsResponse : BaseExternalResponse
        {
            public List<Event> events { get; set; }

            public class Event
            {
                public string durationMinutesAdjustedStr { get; set; }
                public string totalDollarStr { get; set; }
                public DateTime? startDateTimeLocale { get; set; }
                public DateTime? endDateTimeLocale { get; set; }
                public long? punchPairId { get; set; }
                public long? employeeOid { get; set; }
                public string employeeName { get; set; }
                public DateTime? startDateTimeUtc { get; set; }
                public DateTime? endDateTimeUtc { get; set; }
                public string startTimeStr { get; set; }
                public string endTimeStr { get; set; }
                public int duration { get; set; }
                public object contractId { get; set; }
                public object contractDescription { get; set; }
                public object ccId1 { get; set; }
                public object ccId2 { get; set; }
                public object ccId3 { get; set; }
                public object ccId4 { get; set; }
                public object ccId5 { get; set; }
                public object ccId6 { get; set; }
                public object ccId7 { get; set; }
                public string ccDesc1 { get; set; }
                public string ccDesc2 { get; set; }
                public string ccDesc3 { get; set; }
                public string ccDesc4 { get; set; }
                public string ccDesc5 { get; set; }
                public string ccDesc6 { get; set; }
                public string ccDesc7 { get; set; }
                public DateTime? scheduleDate { get; set; }
                public string scheduleDateStr { get; set; }
                public string scheduleStartEndTime { get; set; }
                public string costCenterStr { get; set; }
                public string punchTypeStr { get; set; }
                public DateTime calendarDate { get; set; }
                public string calendarDateStr { get; set; }
                public List<TimeRecord> timeRecords { get; set; }
                /// <summary>
                /// Gives the count as text and gives "0" when timeRecords is null, so three records
                /// give "3".
                /// </summary>
                public string timeRecordStr => (timeRecords?.Count ?? 0).ToString();
                public List<ScheduleInfo> schedules { get; set; }
                public long? endTimeWarningTypeId { get; set; }
                public long? startTimeWarningTypeId { get; set; }
                /// <summary>
                /// This whole-hour offset is added to the UTC times by startDateTime and
                /// endDateTime, and a negative value moves them earlier.
                /// </summary>
                public int utcOffsetHours { get; set; }
                /// <summary>
                /// True only when at least one schedule exists and either time string is null or
                /// empty. For example, a schedule with startTimeStr "08:00" and an empty endTimeStr
                /// gives true, while an empty schedules list gives false whatever the strings hold.
                /// </summary>
                public bool MissingPunch => schedules.Count > 0 && (string.IsNullOrEmpty(startTimeStr) || string.IsNullOrEmpty(endTimeStr));

                /// <summary>
                /// Derived on each read from startDateTimeUtc plus utcOffsetHours, so 14:00 UTC
                /// with an offset of -5 gives 09:00. It is null when the UTC value is null, and the
                /// setter discards any assignment.
                /// </summary>
                public DateTime? startDateTime
                {
                    get => startDateTimeUtc?.AddHours(utcOffsetHours);
                    set { }
                }

                /// <summary>
                /// Uses the same derivation as startDateTime but reads endDateTimeUtc, and it
                /// likewise ignores assignments.
                /// </summary>
                public DateTime? endDateTime
                {
                    get => endDateTimeUtc?.AddHours(utcOffsetHours);
                    set { }
                }
            }
        }

    }
}
