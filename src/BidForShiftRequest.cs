/*
 * Declares request records for placing and cancelling a bid on a shift swap, and a response record
 * that carries only a Meta value.
 */
namespace ObsaLia
{
    public partial class Api
    {
        public record BidForShiftRequest(long companyId, string sessionToken, long employeeOid, long shiftSwapId, string callback)
            : BaseExternalRequest(companyId, sessionToken);

        public record BidForShiftResponse(Meta meta);

        public partial record CancelBidForShiftRequest(long companyId, string sessionToken, long employeeOid, long shiftSwapId, string callback)
            : BaseExternalRequest(companyId, sessionToken);
    }
}
