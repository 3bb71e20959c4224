/*
 * Turns a timecard from the API into a bindable view model and feeds its per-type hour breakdown
 * to a chart. FromExternal converts minute totals into hours and copies each slice summary into a
 * HoursTypeSummary record. GetHoursChartEntries then pairs those records, in list order, with a
 * fixed color palette to build chart entries. Bindable properties generated from the annotated
 * fields carry the values to bound views.
 */
using CommunityToolkit.Maui.Core.Extensions;
using static ObsaLia.Api;
using ObsaLia.Views.Drawables;
using Maui.BindableProperty.Generator.Core;
using Microsoft.Maui.Graphics;

namespace ObsaLia.Models
{
    public partial class TimecardOverview : BindableObject
    {
        /// <summary>
        /// Holds 20 colors assigned by position: the nth summary always gets the nth color, so
        /// reordering the summaries changes which hour type shows which color.
        /// </summary>
        static readonly List<Microsoft.Maui.Graphics.Color> chartColors = new List<Microsoft.Maui.Graphics.Color> { Colors.Salmon,
                                                                                                                    Colors.LimeGreen,
                                                                                                                    Colors.Cyan,
                                                                                                                    Colors.Orchid,
                                                                                                                    Colors.Orange,
                                                                                                                    Colors.HotPink,
                                                                                                                    Colors.SkyBlue,
                                                                                                                    Colors.LightSteelBlue,
                                                                                                                    Colors.DarkSalmon,
                                                                                                                    Colors.Green,
                                                                                                                    Colors.DarkCyan,
                                                                                                                    Colors.DarkOrchid,
                                                                                                                    Colors.DarkOrange,
                                                                                                                    Colors.DeepPink,
                                                                                                                    Colors.DeepSkyBlue,
                                                                                                                    Colors.OrangeRed,
                                                                                                                    Colors.Violet,
                                                                                                                    Colors.YellowGreen,
                                                                                                                    Colors.SteelBlue,
                                                                                                                    Colors.Wheat };
        /// <summary>
        /// Totals are cast to decimal before dividing so fractions survive; for example, 90 worked
        /// minutes become 1.5 hours. A null sliceSummaries gives an empty list, so
        /// HoursTypeSummaries is never null after this factory.
        /// </summary>
        public static TimecardOverview FromExternal(Api.GetCurrentTimecardResponse.Timecard timecard) =>
            new TimecardOverview()
            {
                StartDate = timecard.startDate,
                EndDate = timecard.endDate,
                WorkedHours = (decimal)timecard.workedMinutes / 60,
                OvertimeHours = (decimal)timecard.paidOvertimeMinutes / 60,
                LeaveHours = (decimal)timecard.takenLeaveMinutes / 60,
                FlsaHours = (decimal)timecard.flsaOvertimeMinutes / 60,
                HoursTypeSummaries =
                    timecard.sliceSummaries != null
                    ? timecard.sliceSummaries.Select(ss => new HoursTypeSummary(ss.description, ss.minutes / 60, ss.paramStr2)).ToList()
                    : new List<HoursTypeSummary>()
            };

        public List<HoursChartDrawable.HoursChartEntry> GetHoursChartEntries() {
            // Handles instances built with the parameterless constructor, whose summary list stays
            // null until it is set.
            if (HoursTypeSummaries == null)
                return new List<HoursChartDrawable.HoursChartEntry>();
            // The index overload of Select picks the color. Summaries at index 20 and beyond fall
            // back to black, so several entries can share that color.
            return HoursTypeSummaries
                .Select((hts, i) => new HoursChartDrawable.HoursChartEntry(hts.Description,
                                                                           hts.Hours,
                                                                           hts.ParamStr2,
                                                                           i < chartColors.Count ? chartColors[i] : Colors.Black))
                .ToList();
        }

        /// <summary>
        /// The generator turns each annotated field into a bindable property with a capitalized
        /// name, such as StartDate. FromExternal and data bindings use those properties.
        /// </summary>
        [AutoBindable]
        DateTime? startDate;

        [AutoBindable]
        DateTime? endDate;

        /// <summary>
        /// The default is a C# expression string that the generator inserts into the generated
        /// property, so the hour total reads zero until a value is set.
        /// </summary>
        [AutoBindable(DefaultValue = "decimal.Zero")]
        decimal workedHours;

        [AutoBindable(DefaultValue = "decimal.Zero")]
        decimal overtimeHours;

        [AutoBindable(DefaultValue = "decimal.Zero")]
        decimal leaveHours;

        [AutoBindable(DefaultValue = "decimal.Zero")]
        decimal flsaHours;

        /// <summary>
        /// This is null by default. GetHoursChartEntries treats null as having no entries.
        /// </summary>
        [AutoBindable]
        List<HoursTypeSummary> hoursTypeSummaries;

        /// <summary>
        /// ParamStr2 is passed unchanged into each chart entry built from this record.
        /// </summary>
        public record HoursTypeSummary(string Description, decimal Hours, string ParamStr2);

        /// <summary>
        /// Leaves every property at its default: the dates are null, the hour totals are zero and
        /// the summary list is null.
        /// </summary>
        public TimecardOverview() { }
    }
}
