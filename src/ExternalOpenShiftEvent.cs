/*
 * Adds nullable swap and bid fields to ExternalShiftEvent, and each stays null until set, so
 * "unset" stays distinct from zero or false.
 */
using Microsoft.Maui.Controls;

namespace ObsaLia;
public partial class Api
{
    public class ExternalOpenShiftEvent : ExternalShiftEvent
    {
        public long? shiftSwapId { get; set; }
        public string shiftDurationString { get; set; }
        public bool? alreadyBid { get; set; }
        public int? bidCount { get; set; }
        public int? acceptorCount { get; set; }
        public int? bidStatusId { get; set; }
    }
}
