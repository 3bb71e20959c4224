/*
 * Declares the request and response shapes for submitting and cancelling leave, acting on workflow
 * tasks, reading a leave's schedule events and reading costing level details, nested in the
 * partial Api class. Each request is a positional record that passes companyId and sessionToken to
 * BaseExternalRequest, so every call carries the company and session alongside its own ids. Each
 * response derives from BaseExternalResponse. The submit, cancel and workflow responses add
 * nothing to it, while the schedule and costing responses add init-only, nullable members that may
 * be left unset.
 */
using System;
using System.Collections.Generic;

namespace ObsaLia
{
    public partial class Api
    {
        /// <summary>
        /// A leave request
        /// </summary>
        public record SubmitLeaveRequest(long companyId, string sessionToken, long employeeOid, long leaveId,
            string leaveConfig, string selectedLeaveList, bool editMode)
            : BaseExternalRequest(companyId, sessionToken);

        /// <summary>
        /// Response for requesting time off
        /// </summary>
        public class SubmitLeaveResponse : BaseExternalResponse
        {
        }

        /// <summary>
        /// A leave cancellation request
        /// </summary>
        public record CancelLeaveRequest(long companyId, string sessionToken, long employeeOid, long leaveId, long accountId)
            : BaseExternalRequest(companyId, sessionToken);

        /// <summary>
        /// Response for cancelling time off
        /// </summary>
        public class CancelLeaveResponse : BaseExternalResponse
        {
        }

        /// <summary>
        /// Acts on one workflow item. Action and data are free-form strings, and this record does
        /// not check which values are allowed.
        /// </summary>
        public record ActOnWorkflowTaskRequest(long companyId, string sessionToken, long employeeOid, long workflowId,
                long workflowItemId, long workflowItemTypeId, string action, string data)
            : BaseExternalRequest(companyId, sessionToken);

        /// <summary>
        /// Adds no fields, so the caller learns the outcome only from what BaseExternalResponse
        /// carries.
        /// </summary>
        public class ActOnWorkflowTaskResponse : BaseExternalResponse
        {
        }

        /// <summary>
        /// Returns information about the schedule events for a leave
        /// </summary>
        public record GetLeaveScheduleEventsRequest(long companyId, string sessionToken, long employeeOid, long leaveId)
            : BaseExternalRequest(companyId, sessionToken);

        public class GetLeaveScheduleEventsResponse : BaseExternalResponse
        {
            /// <summary>
            /// Nullable and init-only, so a response may leave out the leave details. Check for
            /// null before reading leaveId or the dates.
            /// </summary>
            public LeaveDetails? details { get; init; }
            /// <summary>
            /// May be null rather than an empty list when no events are returned, so callers should
            /// guard before iterating.
            /// </summary>
            public List<Event>? events { get; init; }

            public class LeaveDetails
            {
                public long leaveId { get; init; }
                public double durationMinutes { get; init; }
                public DateTime startDate { get; init; }
                public DateTime endDate { get; init; }
                public long accountId { get; init; }
                public string? type { get; init; }
            }

            /// <summary>
            /// Start and end are each held twice, as separate date and time DateTime fields, next
            /// to preformatted businessDateStr and businessDayStr strings.
            /// </summary>
            public class Event
            {
                public long id { get; init; }
                public DateTime businessDate { get; init; }
                public string? businessDateStr { get; init; }
                public string? businessDayStr { get; init; }
                public double totalMinutes { get; init; }
                public DateTime startDate { get; init; }
                public DateTime startTime { get; init; }
                public DateTime endDate { get; init; }
                public DateTime endTime { get; init; }
            }
        }

        /// <summary>
        /// Returns information about the details of a costing level
        /// </summary>
        public record GetCostingLevelDetailsRequest(long companyId, string sessionToken, long costCenterId7)
            : BaseExternalRequest(companyId, sessionToken);

        public class GetCostingLevelDetailsResponse : BaseExternalResponse
        {
            /// <summary>
            /// May be null. Each level carries its own options and a required flag, and the level
            /// number is an int while option ids are long.
            /// </summary>
            public List<CostingLevelDetail>? levels { get; init; }

            public class CostingLevelDetail
            {
                public int level { get; init; }
                public string? description { get; init; }
                public bool required { get; init; }
                public List<Option>? options { get; init; }

                public class Option
                {
                    public long id { get; init; }
                    public string? description { get; init; }
                }
            }
        }

    }
}
