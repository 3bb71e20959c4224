/*
 * Holds plain data for one time entry: an id and name, a minutes value with a separate text form,
 * three char flags, and seven numbered cost center id and description slots plus a combined
 * string.
 */
namespace ObsaLia
{
    public partial class Api
    {
        public class TimeRecord
        {
            public long id { get; set; }
            public string name { get; set; }
            public long classifierId { get; set; }
            public string description { get; set; }
            public string hourString { get; set; }
            /// <summary>
            /// minutes is a double and hourString is separate text, and nothing here keeps the two
            /// consistent.
            /// </summary>
            public double minutes { get; set; }
            /// <summary>
            /// These char flags default to '\0' when unset.
            /// </summary>
            public char differential { get; set; }
            public char overridden { get; set; }
            public char manuallyEntered { get; set; }
            public string paramStr1 { get; set; }
            public long companyId { get; set; }
            /// <summary>
            /// Nullable, so an absent id stays null rather than 0.
            /// </summary>
            public long? costCenterId1 { get; set; }
            public long? costCenterId2 { get; set; }
            public long? costCenterId3 { get; set; }
            public long? costCenterId4 { get; set; }
            public long? costCenterId5 { get; set; }
            public long? costCenterId6 { get; set; }
            public long? costCenterId7 { get; set; }
            public string costCenterDesc1 { get; set; }
            public string costCenterDesc2 { get; set; }
            public string costCenterDesc3 { get; set; }
            public string costCenterDesc4 { get; set; }
            public string costCenterDesc5 { get; set; }
            public string costCenterDesc6 { get; set; }
            public string costCenterDesc7 { get; set; }
            public string costCenterStr { get; set; }
        }

    }
}
