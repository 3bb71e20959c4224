/*
 * Models one schedule entry with its times, flags and descriptive text. Three alias properties
 * read and write existing fields under other names, and each new instance gets its own fresh Guid.
 */
using System;

namespace ObsaLia
{
    public partial class Api
    {
        public class ScheduleInfo
        {
            public long id { get; set; }
            public long itemTypeId { get; set; }
            public float totalMinutes { get; set; }
            public long shiftId { get; set; }
            public long scheduleId { get; set; }
            public DateTime businessDate { get; set; }
            public string schedule { get; set; }
            public long itemId { get; set; }
            public string ccDesc1 { get; set; }
            public string ccDesc2 { get; set; }
            public string ccDesc3 { get; set; }
            public string ccDesc4 { get; set; }
            public string ccDesc5 { get; set; }
            public string ccDesc6 { get; set; }
            public string ccDesc7 { get; set; }
            public long? employeeOid { get; set; }
            public long? companyId { get; set; }
            public bool isDeleted { get; set; }
            public int patternDay { get; set; }
            /// <summary>
            /// approved and offDay are single-character flags held as char, and when unset they
            /// default to '\0', not to a letter.
            /// </summary>
            public char approved { get; set; }
            /// <summary>
            /// startTime, endTime and mealDuration are plain ints, and nothing in this type checks
            /// their range or that the end comes after the start.
            /// </summary>
            public int startTime { get; set; }
            public int endTime { get; set; }
            public int mealDuration { get; set; }
            public string scheduleTypeUniqueName { get; set; }
            public bool dirty { get; set; }
            public long updated { get; set; }
            public bool isSelf { get; set; }
            public bool authorizedForSelf { get; set; }
            public bool authorizedForAnother { get; set; }
            public bool authorizedForShiftSwapForSelf { get; set; }
            public bool authorizedForShiftSwapForAnother { get; set; }
            public bool authorizedForScheduleForAnother { get; set; }
            public bool authorizedForScheduleForSelf { get; set; }
            public string shiftDurationStr { get; set; }
            public string notes { get; set; }
            /// <summary>
            /// Initialized for each instance, so entries built separately get distinct guids unless
            /// one is assigned.
            /// </summary>
            public Guid guid { get; set; } = Guid.NewGuid();
            public string itemTypeStr { get; set; }
            public char offDay { get; set; }

            /// <summary>
            /// EventId, shiftTime and unitFloor alias id, schedule and ccDesc3 and have no storage
            /// of their own, so setting either name of a pair changes the other.
            /// </summary>
            public long EventId { get => id; set => id = value; }
            public string shiftTime { get => schedule; set => schedule = value; }
            public string unitFloor { get => ccDesc3; set => ccDesc3 = value; }
            /// <summary>
            /// Unlike the aliases above, shiftType and isToggled have their own storage.
            /// </summary>
            public string shiftType { get; set; }
            public bool isToggled { get; set; }
        }
    }
}
