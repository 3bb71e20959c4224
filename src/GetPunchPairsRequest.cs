namespace ObsaLia
{
    public partial class Api
    {
        /// <summary>
        /// Fields for fetching timesheets
        /// </summary>
        public partial record GetPunchPairsRequest
        {
        }
    }
}
