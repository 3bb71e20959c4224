/*
 * Request record that adds an employee, two flags and a callback to BaseExternalRequest's company
 * and session fields.
 */
namespace ObsaLia
{
    public partial class Api
    {
        public record GetOpenShiftsRequest(long companyId, string sessionToken, long employeeOid, bool getShiftsToApprove, bool getShiftHistory, string callback)
            : BaseExternalRequest(companyId, sessionToken);
    }

}
