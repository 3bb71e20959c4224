/*
 * Holds one day in a schedule preview: its date, which kind of shift falls on it, and whether it
 * is today. Each of these is a bindable property set once by the constructor. Read-only flags
 * expose the shift kind as separate booleans for the UI to bind to.
 */
using static ObsaLia.Api.CurrentScheduleResponse;

namespace ObsaLia.Models
{
    public class SchedulePreviewEvent : BindableObject
    {

        public static readonly BindableProperty DateProperty =
            BindableProperty.Create(
                nameof(Date),
                typeof(DateTime),
                typeof(SchedulePreviewEvent),
                default(DateTime),
                BindingMode.OneWay,
                null,
                null,
                null);
        private readonly DateTime _date;
        public DateTime Date
        {
            get => (DateTime)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        /// <summary>
        /// Inside this class the name Type resolves to the nested enum, not System.Type, so the
        /// property is registered as that enum with None as its default.
        /// </summary>
        public static readonly BindableProperty ShiftTypeProperty =
            BindableProperty.Create(
                nameof(ShiftType),
                typeof(Type),
                typeof(SchedulePreviewEvent),
                Type.None,
                BindingMode.OneWay,
                null,
                null,
                null);
        private readonly Type _shiftType;
        public Type ShiftType
        {
            get => (Type)GetValue(ShiftTypeProperty);
            set => SetValue(ShiftTypeProperty, value);
        }

        /// <summary>
        /// Unlike ScheduleEvent.IsToday, this value is supplied by the caller and stored, so it is
        /// not recomputed as the date changes.
        /// </summary>
        public static readonly BindableProperty IsTodayProperty =
            BindableProperty.Create(
                nameof(IsToday),
                typeof(bool),
                typeof(SchedulePreviewEvent),
                false,
                BindingMode.OneWay,
                null,
                null,
                null);
        private readonly bool _isToday;
        public bool IsToday
        {
            get => (bool)GetValue(IsTodayProperty);
            set => SetValue(IsTodayProperty, value);
        }

        /// <summary>
        /// These flags derive from ShiftType on each read. Setting ShiftType raises change
        /// notification only under its own name, so bindings to these flags are not refreshed by
        /// that change. Exactly one flag is true for any defined enum value.
        /// </summary>
        public bool IsNone { get => ShiftType == Type.None; }
        public bool IsDay { get => ShiftType == Type.Day; }
        public bool IsEvening { get => ShiftType == Type.Evening; }
        public bool IsNight { get => ShiftType == Type.Night; }

        public SchedulePreviewEvent(DateTime date, Type shiftType, bool isToday)
        {
            Date = date;
            ShiftType = shiftType;
            IsToday = isToday;
        }

        public enum Type {
            None,
            Day,
            Evening,
            Night
        }
    }
}
