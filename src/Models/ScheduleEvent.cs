/*
 * Wraps one schedule event from the API response in a bindable object so the UI can bind to it.
 * The constructor copies the event's date, times, duration text, location labels and coordinates
 * into bindable properties. Along the way it applies two rules: the unit label can be suppressed
 * on request, and zero coordinates are stored as null. The original response object stays
 * reachable through rawScheduleEvent. IsToday is computed when read rather than stored.
 */
using static ObsaLia.Api;

namespace ObsaLia.Models
{
    public class ScheduleEvent : BindableObject
    {

        /// <summary>
        /// Each bindable property keeps its value in the BindableObject's own value store, reached
        /// through GetValue and SetValue. The registrations use OneWay as the default binding mode
        /// and pass null for validation and change callbacks, so any value of the declared type is
        /// accepted as is.
        /// </summary>
        public static readonly BindableProperty BusinessDateProperty =
            BindableProperty.Create(
                nameof(BusinessDate),
                typeof(DateTime),
                typeof(ScheduleEvent),
                default(DateTime),
                BindingMode.OneWay,
                null,
                null,
                null);
        private readonly DateTime _businessDate;
        public DateTime BusinessDate
        {
            // Until the constructor assigns it, this reads back default(DateTime), the registered
            // default.
            get => (DateTime)GetValue(BusinessDateProperty);
            set => SetValue(BusinessDateProperty, value);
        }

        public static readonly BindableProperty StartDateTimeProperty =
            BindableProperty.Create(
                nameof(StartDateTime),
                typeof(DateTime),
                typeof(ScheduleEvent),
                default(DateTime),
                BindingMode.OneWay,
                null,
                null,
                null);
        private readonly DateTime _startDateTime;
        public DateTime StartDateTime
        {
            get => (DateTime)GetValue(StartDateTimeProperty);
            set => SetValue(StartDateTimeProperty, value);
        }

        public static readonly BindableProperty EndDateTimeProperty =
            BindableProperty.Create(
                nameof(EndDateTime),
                typeof(DateTime),
                typeof(ScheduleEvent),
                default(DateTime),
                BindingMode.OneWay,
                null,
                null,
                null);
        private readonly DateTime _endDateTime;
        public DateTime EndDateTime
        {
            get => (DateTime)GetValue(EndDateTimeProperty);
            set => SetValue(EndDateTimeProperty, value);
        }

        /// <summary>
        /// Duration holds the response's preformatted text rather than a value computed from
        /// StartDateTime and EndDateTime, so nothing keeps the two in step.
        /// </summary>
        public static readonly BindableProperty DurationProperty =
            BindableProperty.Create(
                nameof(Duration),
                typeof(string),
                typeof(ScheduleEvent),
                null,
                BindingMode.OneWay,
                null,
                null,
                null);
        private readonly string _duration;
        public string Duration
        {
            get => (string)GetValue(DurationProperty);
            set => SetValue(DurationProperty, value);
        }

        public static readonly BindableProperty FacilityProperty =
            BindableProperty.Create(
                nameof(Facility),
                typeof(string),
                typeof(ScheduleEvent),
                null,
                BindingMode.OneWay,
                null,
                null,
                null);
        private readonly string _facility;
        public string Facility
        {
            get => (string)GetValue(FacilityProperty);
            set => SetValue(FacilityProperty, value);
        }

        public static readonly BindableProperty UnitProperty =
            BindableProperty.Create(
                nameof(Unit),
                typeof(string),
                typeof(ScheduleEvent),
                null,
                BindingMode.OneWay,
                null,
                null,
                null);
        private readonly string _unit;
        public string Unit
        {
            get => (string)GetValue(UnitProperty);
            set => SetValue(UnitProperty, value);
        }

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(
                nameof(Position),
                typeof(string),
                typeof(ScheduleEvent),
                null,
                BindingMode.OneWay,
                null,
                null,
                null);
        private readonly string _position;
        public string Position
        {
            get => (string)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public static readonly BindableProperty LatitudeProperty =
            BindableProperty.Create(
                nameof(Latitude),
                typeof(double?),
                typeof(ScheduleEvent),
                null,
                BindingMode.OneWay,
                null,
                null,
                null);
        private readonly double? _latitude;
        public double? Latitude
        {
            get => (double?)GetValue(LatitudeProperty);
            set => SetValue(LatitudeProperty, value);
        }

        public static readonly BindableProperty LongitudeProperty =
            BindableProperty.Create(
                nameof(Longitude),
                typeof(double?),
                typeof(ScheduleEvent),
                null,
                BindingMode.OneWay,
                null,
                null,
                null);
        private readonly double? _longitude;
        public double? Longitude
        {
            get => (double?)GetValue(LongitudeProperty);
            set => SetValue(LongitudeProperty, value);
        }

        /// <summary>
        /// The default is false even though the type is nullable. The constructor never assigns
        /// Selected, so each instance starts as false, and only outside code can change it to true
        /// or null.
        /// </summary>
        public static readonly BindableProperty SelectedProperty =
            BindableProperty.Create(
                nameof(Selected),
                typeof(bool?),
                typeof(ScheduleEvent),
                false,
                BindingMode.OneWay,
                null,
                null,
                null);
        private readonly bool? _selected;
        public bool? Selected
        {
            get => (bool?)GetValue(SelectedProperty);
            set => SetValue(SelectedProperty, value);
        }

        /// <summary>
        /// Compares against today's date on every read, so the answer changes once the clock passes
        /// midnight. This is a plain property, so no change notification is raised when that
        /// happens. The match is exact on date and time: a BusinessDate carrying any time other
        /// than midnight never equals DateTime.Now.Date.
        /// </summary>
        public bool IsToday { get => BusinessDate == DateTime.Now.Date; }
        /// <summary>
        /// Keeps the event this object was built from, so callers can reach response fields that
        /// have no bindable counterpart.
        /// </summary>
        public CurrentScheduleResponse.Event? rawScheduleEvent;

        public ScheduleEvent(CurrentScheduleResponse.Event _event, bool hideUnit )
        {
            BusinessDate = _event.businessDate;
            StartDateTime = _event.startDateTimeLocale;
            EndDateTime = _event.endDateTimeLocale;
            Duration = _event.durationStr;
            Facility = _event.ccDesc7;
            // When hideUnit is true, Unit stays null whatever the response holds.
            Unit = hideUnit ? null : _event.ccDesc3;
            Position = _event.ccDesc2;
            // A coordinate of exactly 0.0 is treated as absent. For example, lat 0.0 gives a null
            // Latitude, while lat 45.5 gives 45.5. A genuine zero latitude or longitude therefore
            // also reads as null.
            Latitude = _event.lat == 0.0 ? null : _event.lat;
            Longitude = _event.lon == 0.0 ? null : _event.lon;
            rawScheduleEvent = _event;
        }
    }
}
