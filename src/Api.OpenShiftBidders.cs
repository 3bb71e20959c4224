/*
 * Declares the request and response shapes that the Api class uses for open-shift bidding,
 * open-shift approval, pay stubs and employee detail updates. Requests are positional records,
 * most of them built on BaseExternalRequest so they carry the company id and session token.
 * Responses are classes with settable properties, and two of them nest a type for their list
 * items. No methods are declared, so these types only hold data.
 */
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ObsaLia;

public partial class Api
{
  /**
  * Get Open Shifts Bidders
  */
  public record GetOpenShiftBiddersRequest(
    long companyId,
    string sessionToken,
    long? shiftSwapId,
    bool? contractorFlag,
    bool? showAvailableOnly
  ) : BaseExternalRequest(companyId, sessionToken);

  /// <summary>
  /// Describes one open shift as a whole: its dates, unit, position and bid counts, with the people
  /// who bid on it in bidders. Because bidders is nullable, a reader must handle a missing list as
  /// well as an empty one.
  /// </summary>
  public class OpenShiftBiddersResponse : BaseExternalResponse
  {
    public DateTime startDate { get; set; }
    public DateTime endDate { get; set; }
    public string? unit { get; set; }
    public string? duration { get; set; }
    public string? time { get; set; }
    public string? position { get; set; }
    public int bidCount { get; set; }
    public int totalBidders { get; set; }
    public long? bidShiftStatusId { get; set; }
    public int status { get; set; }
    public long? approvedOid { get; set; }
    public List<OpenshiftBidder>? bidders { get; set; }

    /// <summary>
    /// One bidder row. The bool, int and double members are not nullable, so they read as false or
    /// zero when no value was set.
    /// </summary>
    public class OpenshiftBidder
    {
      public long id { get; set; }
      public long oid { get; set; }
      public string? effectiveDate { get; set; }
      public string? expirationDate { get; set; }
      public string? firstName { get; set; }
      public string? lastName { get; set; }
      public string? name { get; set; }
      public string? badgeNumber { get; set; }
      public string? alternateCredential { get; set; }
      public bool alreadyBidForShift { get; set; }
      public int flaggedAvailableForShift { get; set; }
      public double percentCost { get; set; }
      public double workedMinutes { get; set; }
      public double scheduledMinutes { get; set; }
      public int yearsOfService { get; set; }
      public double contiguousHoursWithNewShift { get; set; }
      public bool hasCellPhoneInfo { get; set; }
      public bool hasLoggedIntoMobileApp { get; set; }
      public string? organization { get; set; }
      public string? costCenterStrFillShift { get; set; }
      public bool approved { get; set; }
      public bool rejected { get; set; }
      public long? bidStatusId { get; set; }
    }
  }

  /**
  * Approve Open Shift
  */
  public record ApproveOpenShiftRequest(
    long companyId,
    string sessionToken,
    string? GridValues,
    string? shiftDetail,
    long? shiftSwapId,
    long? swapReasonId,
    DateTime shiftDate,
    int? shiftOffset
  ) : BaseExternalRequest(companyId, sessionToken);
  /// <summary>
  /// Declares no members and no base type, so an instance holds nothing from a reply.
  /// </summary>
  public class ApproveOpenShiftResponse { }

  /**
  * Get Paystubs for a specified User
  */
  public record PayStubRequest(
    long companyId,
    string sessionToken
  ) : BaseExternalRequest(companyId, sessionToken)
  {
    /// <summary>
    /// Static, so it belongs to the type rather than to a request value. System.Text.Json
    /// serializes only instance properties, so it is not written out with the record.
    /// </summary>
    public static string origin => "SMART_DEVICE";
  }

  public class PayStubResponse : BaseExternalResponse
  {
    /// <summary>
    /// Each Data entry is one pay stub, and the list itself may be null.
    /// </summary>
    public List<Data>? paystubs { get; set; }
    public class Data
    {
      public long id { get; set; }
      public long employeeOid { get; set; }
      public long companyId { get; set; }
      public long? costCenterId7 { get; set; }

      public long payTypeId { get; set; }
      public string? payTypeStr { get; set; }
      public decimal hours { get; set; }

      public decimal employerTaxes { get; set; }
      public decimal gross { get; set; }
      public decimal deductions { get; set; }
      public decimal taxes { get; set; }
      public decimal directDeposit { get; set; }
      public decimal netPay { get; set; }

      public decimal checkAmount { get; set; }
      public string? checkNumber { get; set; }
      public string? voucherNumber { get; set; }
      /// <summary>
      /// manualCheck and isVoided are single characters rather than bools, and modificationType may
      /// be null. Their codes are not interpreted here.
      /// </summary>
      public char manualCheck { get; set; }

      public Guid guid { get; set; }
      public char isVoided { get; set; }
      public char? modificationType { get; set; }

      /// <summary>
      /// The dates exist both as DateTime values and as the preformatted strings startEndDateStr,
      /// startDateStr and endDateStr. Nothing here keeps the two forms in step.
      /// </summary>
      public DateTime startDate { get; set; }
      public DateTime endDate { get; set; }
      public string? startEndDateStr { get; set; }
      public long payrollId { get; set; }
      public long manualCheckReportId { get; set; }
      public string? manualCheckReportUniqueName { get; set; }

      public string? startDateStr { get; set; }
      public string? endDateStr { get; set; }
    }
  }

  /**
  * Update Employee personal details
  */
  public record UpdatePersonalDetailsRequest(
    long companyId,
    string sessionToken,
    string userId,
    string formValues
  ) : BaseExternalRequest(companyId, sessionToken);
  /// <summary>
  /// Unlike the records around it, this one has no base record. companyId and sessionToken are
  /// therefore its own positional properties, and it is not a BaseExternalRequest.
  /// </summary>
  public record UpdateEmployeeBankingRequest(
    long companyId,
    string sessionToken,
    string userId,
    string formValues
  );

  public partial record UpdateEmployeeCertificationRequest(
    long companyId,
    string sessionToken,
    string userId,
    string formValues
  ) : BaseExternalRequest(companyId, sessionToken)
  {
    /// <summary>
    /// Declaring userId and formValues by hand replaces the properties the record would otherwise
    /// generate for those parameters. The fields take the constructor values, and the init
    /// accessors let object initializers or with expressions replace them.
    /// </summary>
    private readonly string _userId = userId;
    private readonly string _formValues = formValues;
    public string userId { get => _userId; init => _userId = value; }
    public string formValues { get => _formValues; init => _formValues = value; }
  }
}
