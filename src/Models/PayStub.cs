/*
 * Holds one pay stub's values in read-only backing fields marked AutoBindable, from which the
 * Maui.BindableProperty.Generator creates bindable properties on this BindableObject. The other
 * part of this class fills them from the API response in FromExternal. The computed properties
 * then derive a display period and two payment flags from the amounts.
 */
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Models;

public partial class PayStub : BindableObject
{
    #region Bound Properties

    [AutoBindable]
    private readonly long? _id;

    [AutoBindable]
    private readonly DateTime? _startDate;

    [AutoBindable]
    private readonly DateTime? _endDate;

    [AutoBindable]
    private readonly decimal? _gross;

    [AutoBindable]
    private readonly decimal? _net;

    [AutoBindable]
    private readonly decimal? _deductions;

    [AutoBindable]
    private readonly decimal? _taxes;

    [AutoBindable]
    private readonly decimal? _directDepositAmount;

    [AutoBindable]
    private readonly string? _voucherNumber;

    [AutoBindable]
    private readonly decimal? _checkAmount;

    [AutoBindable]
    private readonly string? _checkNumber;

    /// <summary>
    /// True only when the external manual-check value equals the character 'Y'; any other value
    /// gives false, never null.
    /// </summary>
    [AutoBindable]
    private readonly bool? _manualCheck;

    [AutoBindable]
    private readonly Guid? _guid;

    [AutoBindable]
    private readonly long? _costCenterId7;

    [AutoBindable]
    private readonly long? _reportId;

    [AutoBindable]
    private readonly string? _reportUniqueName;

    [AutoBindable]
    private readonly long? _payrollId;

    [AutoBindable]
    private readonly long? _employeePayrollId;

    [AutoBindable]
    private readonly string? _startDateStr;

    [AutoBindable]
    private readonly string? _endDateStr;

    #endregion

    #region Computed Properties

    /// <summary>
    ///     String representation of the start and end dates interval
    /// </summary>
    public string Period => $"{StartDate:d} -> {EndDate:d}";

    /// <summary>
    ///     Flag indicating if the direct deposit amount is greater than 0
    /// </summary>
    public bool HasDirectDeposit
    {
        get
        {
            // A null amount counts as no direct deposit, and so do zero and negative amounts: 0.00
            // gives false, 12.50 gives true.
            if (DirectDepositAmount.HasValue)
            {
                return DirectDepositAmount.Value > decimal.Zero;
            }

            return false;
        }
    }

    /// <summary>
    ///     Flag indicating if the check amount is greater than 0
    /// </summary>
    public bool HasCheck
    {
        get
        {
            // Same rule as HasDirectDeposit: a null, zero or negative check amount gives false.
            if (CheckAmount.HasValue)
            {
                return CheckAmount.Value > decimal.Zero;
            }

            return false;
        }
    }

    #endregion
}
