/*
 * Turns an open-shift bidders response into bindable models for display, one per bidder in
 * response order. Each bidder's status ID is resolved through the given classifiers into a fixed
 * English label.
 */
using static ObsaLia.Api;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Models;

public partial class OpenShiftBidder : BindableObject
{
    #region BINDABLE PROPERTIES

    /// <summary>
    /// The generator turns each of these fields into a bindable property, such as EmployeeOid,
    /// which the initializer below sets.
    /// </summary>
    [AutoBindable] private readonly long? _employeeOid;
    [AutoBindable] private readonly string? _name;
    [AutoBindable] private readonly long? _bidStatusId;
    [AutoBindable] private readonly string? _bidStatusStr;
    [AutoBindable] private readonly double? _percentCost;
    [AutoBindable] private readonly double? _workedMinutes;

    #endregion

    public static List<OpenShiftBidder> FromExternal(OpenShiftBiddersResponse response, ExternalClassifers externalClassifiers)
    {
        var models = new List<OpenShiftBidder>();

        // A null bidders list throws here; an empty one returns an empty list.
        foreach (var bidder in response.bidders)
        {
            // A missing status ID is looked up as 0.
            var status = OpenShift.GetOpenShiftBidStatus(bidder.bidStatusId ?? 0, externalClassifiers);
            // Any status other than the five named gets "N/A", while BidStatusId keeps the raw,
            // possibly null, ID.
            models.Add(new OpenShiftBidder
            {
                EmployeeOid = bidder.oid,
                Name = bidder.name,
                BidStatusId = bidder.bidStatusId,
                BidStatusStr = status == OpenShift.OpenShiftStatus.Open ? "Open" :
                               status == OpenShift.OpenShiftStatus.Approved ? "Approved" :
                               status == OpenShift.OpenShiftStatus.Cancelled ? "Cancelled" :
                               status == OpenShift.OpenShiftStatus.Declined ? "Declined" :
                               status == OpenShift.OpenShiftStatus.Pending ? "Pending" : "N/A",
                PercentCost = bidder.percentCost,
                WorkedMinutes = bidder.workedMinutes,
            });
        }

        return models;
    }
}
