/*
 * Models an open shift for the UI to bind to, built from either of two external response shapes.
 * Each FromExternal overload first turns the server's numeric bid status id into an
 * OpenShiftStatus through GetOpenShiftBidStatus, using the classifier set passed in. It then fills
 * the one-way bindable properties generated from the private fields. The Is* flags and
 * IsActionable are read from BidStatus and CanBid, so they only mean something once a factory has
 * set those two.
 */
using static ObsaLia.Api;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Models
{
    public partial class OpenShift : BindableObject
    {
        public enum OpenShiftBidStatus
        {
            Accepted,
            Pending,
            Rejected,
            Submitted,
            Approved,
            FullyApproved,
            Cancelled,
            Bypassed,
        }

        public enum OpenShiftStatus
        {
            Open,
            Pending,
            Approved,
            Declined,
            Cancelled,
        }

        /// <summary>
        /// Each private field backs a generated bindable property with a one-way default binding,
        /// named without the underscore (Id for _id, and so on). The factories below set the fields
        /// through those properties.
        /// </summary>
        [AutoBindable(DefaultBindingMode = nameof(BindingMode.OneWay))]
        private readonly long? _id;

        [AutoBindable(DefaultBindingMode = nameof(BindingMode.OneWay))]
        private readonly DateTime? _date;

        [AutoBindable(DefaultBindingMode = nameof(BindingMode.OneWay))]
        private readonly string _startTime;

        [AutoBindable(DefaultBindingMode = nameof(BindingMode.OneWay))]
        private readonly string _endTime;

        [AutoBindable(DefaultBindingMode = nameof(BindingMode.OneWay))]
        private readonly string _shift;

        [AutoBindable(DefaultBindingMode = nameof(BindingMode.OneWay))]
        private readonly string _hours;

        [AutoBindable(DefaultBindingMode = nameof(BindingMode.OneWay))]
        private readonly string _facility;

        [AutoBindable(DefaultBindingMode = nameof(BindingMode.OneWay))]
        private readonly string _unit;

        [AutoBindable(DefaultBindingMode = nameof(BindingMode.OneWay))]
        private readonly string _position;

        [AutoBindable(DefaultBindingMode = nameof(BindingMode.OneWay))]
        private readonly int? _bidderCount;

        /// <summary>
        /// Only the bidders-response overload sets this, so shifts built from events leave it null.
        /// </summary>
        [AutoBindable(DefaultBindingMode = nameof(BindingMode.OneWay))]
        private readonly int? _bidderTotal;

        [AutoBindable(DefaultBindingMode = nameof(BindingMode.OneWay))]
        private readonly bool? _canBid;

        /// <summary>
        /// This is typed OpenShiftStatus, not OpenShiftBidStatus. While it is null, every Is* flag
        /// below is false.
        /// </summary>
        [AutoBindable(DefaultBindingMode = nameof(BindingMode.OneWay))]
        private readonly OpenShiftStatus? _bidStatus;

        [AutoBindable(DefaultBindingMode = nameof(BindingMode.OneWay))]
        private readonly string _bidStatusStr;

        public bool IsOpen => BidStatus == OpenShiftStatus.Open;
        public bool IsPending => BidStatus == OpenShiftStatus.Pending;
        public bool IsApproved => BidStatus == OpenShiftStatus.Approved;
        public bool IsDeclined => BidStatus == OpenShiftStatus.Declined;
        public bool IsCancelled => BidStatus == OpenShiftStatus.Cancelled;
        /// <summary>
        /// A null CanBid counts as false here. For example, CanBid true with status Approved gives
        /// false, and CanBid true with Pending gives true.
        /// </summary>
        public bool IsActionable => CanBid == true && (IsOpen || IsPending);

        /// <summary>
        /// Resolves the id to a classifier uniqueName, then folds that name into the five display
        /// statuses.
        /// </summary>
        public static OpenShiftStatus GetOpenShiftBidStatus(long bidStatusId, ExternalClassifers externalClassifiers)
        {
            // The dictionary is rebuilt on every call, with classifier id as key and uniqueName as
            // value. If two classifiers share an id, the initializer's Add throws
            // ArgumentException.
            Dictionary<long, string> classifers = new()
            {
                { externalClassifiers.AcceptedOpenShift.id, externalClassifiers.AcceptedOpenShift.uniqueName },
                { externalClassifiers.PendingOpenShift.id, externalClassifiers.PendingOpenShift.uniqueName },
                { externalClassifiers.RejectedOpenShift.id, externalClassifiers.RejectedOpenShift.uniqueName },
                { externalClassifiers.SubmittedOpenShift.id, externalClassifiers.SubmittedOpenShift.uniqueName },
                { externalClassifiers.ApprovedOpenShift.id, externalClassifiers.ApprovedOpenShift.uniqueName },
                { externalClassifiers.FullyApprovedOpenShift.id, externalClassifiers.FullyApprovedOpenShift.uniqueName },
                { externalClassifiers.CancelledOpenShift.id, externalClassifiers.CancelledOpenShift.uniqueName },
                { externalClassifiers.BypassedOpenShift.id, externalClassifiers.BypassedOpenShift.uniqueName },
            };

            // An id missing from the dictionary yields null and falls to the default arm, Open. So
            // do names with no arm, such as SUBMITTED. The server's ACCEPTED maps to Pending and
            // its PENDING maps to Open, so the names do not line up one to one.
            return (classifers.GetValueOrDefault(bidStatusId) switch
            {
                "ACCEPTED" => OpenShiftStatus.Pending,
                "REJECTED" => OpenShiftStatus.Declined,
                "BYPASSED" => OpenShiftStatus.Cancelled,
                "CANCELLED" => OpenShiftStatus.Cancelled,
                "APPROVED" => OpenShiftStatus.Approved,
                "FULLY_APPROVED" => OpenShiftStatus.Approved,
                "PENDING" => OpenShiftStatus.Open,
                _ => OpenShiftStatus.Open
            });
        }

        public static OpenShift FromExternal(ExternalOpenShiftEvent _event, long employeeOid, bool hideUnit, bool isScheduler, ExternalClassifers externalClassifiers)
        {
            // A null bidStatusId becomes 0, which resolves to Open unless some classifier has id
            // 0.
            var status = GetOpenShiftBidStatus(_event.bidStatusId.GetValueOrDefault(), externalClassifiers);

            // Unit is null when hideUnit is set. CanBid is always false for schedulers. For anyone
            // else it is true when alreadyBid equals false, or when the status is Pending, so a
            // bid that was already placed but is still Pending can still be acted on.
            return new OpenShift
            {
                Id = _event.shiftSwapId,
                Date = _event.businessDate,
                Shift = _event.startTimeStr + " ➜ " + _event.endTimeStr,
                Hours = _event.durationStrNoMeal,
                Facility = _event.ccDesc7,
                Unit = hideUnit ? null : _event.ccDesc3,
                Position = _event.ccDesc2,
                BidderCount = _event.acceptorCount,
                CanBid = !isScheduler && (_event.alreadyBid == false || status == OpenShiftStatus.Pending),
                BidStatus = status,
                BidStatusStr = status switch
                {
                    OpenShiftStatus.Open => "Open",
                    OpenShiftStatus.Approved => "Approved",
                    OpenShiftStatus.Cancelled => "Cancelled",
                    OpenShiftStatus.Declined => "Declined",
                    OpenShiftStatus.Pending => "Pending",
                    _ => "N/A",
                },
            };
        }

        /// <summary>
        /// Builds a summary from a bidders response. Id is always 0, and Facility and CanBid are
        /// left unset. Because CanBid stays null, IsActionable is false for these shifts.
        /// </summary>
        public static OpenShift FromExternal(OpenShiftBiddersResponse response, ExternalClassifers externalClassifiers)
        {
            // A missing bidShiftStatusId becomes 0 before the lookup, the same as in the event
            // overload.
            var status = GetOpenShiftBidStatus(response.bidShiftStatusId.GetValueOrDefault(), externalClassifiers);

            return new OpenShift
            {
                Id = 0,
                Date = response.startDate,
                Shift = response.time,
                Hours = response.duration,
                Unit = response.unit,
                Position = response.position,
                BidderCount = response.bidCount,
                BidderTotal = response.totalBidders,
                BidStatus = status,
                BidStatusStr = status switch
                {
                    OpenShiftStatus.Open => "Open",
                    OpenShiftStatus.Approved => "Approved",
                    OpenShiftStatus.Cancelled => "Cancelled",
                    OpenShiftStatus.Declined => "Declined",
                    OpenShiftStatus.Pending => "Pending",
                    _ => "N/A",
                },
            };
        }
    }
}
