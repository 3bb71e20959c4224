/*
 * Defines the shift event shape that ExternalOpenShiftEvent extends. It holds identifiers, times
 * in both UTC and locale form with their display strings, seven numbered ccId and ccDesc slots,
 * client and address details, coordinates, and verification flags with their messages. The class
 * holds data only and has no logic, so nothing here keeps paired values consistent with each
 * other.
 */
using System;
using Microsoft.Maui;

namespace ObsaLia
{
    public partial class Api
    {
        public class ExternalShiftEvent
        {
            public int order { get; set; }
            public string offDay { get; set; }
            public long scheduleEventId { get; set; }
            /// <summary>
            /// Typed as object, so any assigned value is held as it is, with no conversion.
            /// </summary>
            public object contractId { get; set; }
            public object clientOid { get; set; }
            /// <summary>
            /// UTC and locale times are stored as separate fields, and this class never converts
            /// one into the other.
            /// </summary>
            public DateTime startDateTimeUtc { get; set; }
            public bool matchContractOwner { get; set; }
            public DateTime endDateTimeUtc { get; set; }
            public string description { get; set; }
            public string startTimeStr { get; set; }
            public string endTimeStr { get; set; }
            public string durationStr { get; set; }
            /// <summary>
            /// Nullable, so an unset slot reads as null rather than 0.
            /// </summary>
            public long? ccId1 { get; set; }
            public long? ccId2 { get; set; }
            public long? ccId3 { get; set; }
            public long? ccId4 { get; set; }
            public long? ccId5 { get; set; }
            public long? ccId6 { get; set; }
            public long? ccId7 { get; set; }
            public string ccDesc1 { get; set; }
            public string ccDesc2 { get; set; }
            public string ccDesc3 { get; set; }
            public string ccDesc4 { get; set; }
            public string ccDesc5 { get; set; }
            public string ccDesc6 { get; set; }
            public string ccDesc7 { get; set; }
            public string itemTypeUniqueName { get; set; }
            public bool isWeeklyDuration { get; set; }
            public bool durationEvent { get; set; }
            public string clientName { get; set; }
            public string contractDescription { get; set; }
            public string contractNumber { get; set; }
            public string addressLine1 { get; set; }
            public string addressLine2 { get; set; }
            public string cityStateZip { get; set; }
            /// <summary>
            /// lat and lon are non-nullable doubles, so unset coordinates read as 0.
            /// </summary>
            public double lat { get; set; }
            public double lon { get; set; }
            public string primaryContact { get; set; }
            public DateTime startDateTimeLocale { get; set; }
            public DateTime endDateTimeLocale { get; set; }
            public bool locationVerified { get; set; }
            /// <summary>
            /// These verification details are typed as object and may hold any value, including
            /// null, and the bool flags beside them are separate fields.
            /// </summary>
            public object locationVerifiedMethod { get; set; }
            public object locationVerifiedMessage { get; set; }
            public bool scheduleVerified { get; set; }
            public object scheduleVerifiedWarning { get; set; }
            public object scheduleVerifiedMessage { get; set; }
            public object contractBalanceVerifiedMessage { get; set; }
            public object locationVerifiedMessageType { get; set; }
            public object scheduleEarlyVerifiedMessageType { get; set; }
            public object scheduleLateVerifiedMessageType { get; set; }
            public object contractBalanceVerifiedMessageType { get; set; }
            public bool empHasPendingShiftSwap { get; set; }
            /// <summary>
            /// businessDate is stored on its own and is not derived from the start time.
            /// </summary>
            public DateTime businessDate { get; set; }
            public string durationStrNoMeal { get; set; }
        }

    }
}
