using static ObsaLia.Api;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Models;

public partial class BenefitHistorySummary : BindableObject
{
    [AutoBindable]
    private readonly long _leaveId;
    [AutoBindable]
    private readonly long _accountId;
    [AutoBindable]
    private readonly string _accountDescription;
    [AutoBindable]
    private readonly DateTime _startDate;
    [AutoBindable]
    private readonly DateTime _endDate;
    /// <summary>
    /// The server's text, for example "Submitted", "Fully Approved" or "Disapproved".
    /// </summary>
    [AutoBindable]
    private readonly string _status;
    [AutoBindable]
    private readonly double _durationHours;

    public BenefitHistorySummary(GetLeaveHistoryResponse.Items item)
    {
        LeaveId = item.id;
        AccountId = item.accountId;
        AccountDescription = item.accountDescription;
        // The reply's times are GMT; they are shown in local time. ToLocalTime treats a value of
        // unspecified Kind as UTC.
        StartDate = item.startDateTimeGmt.ToLocalTime();
        EndDate = item.endDateTimeGmt.ToLocalTime();
        Status = item.status;
        DurationHours = item.duration;
    }
}
