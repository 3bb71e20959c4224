namespace ObsaLia.Models;

public partial class PayStub
{
    #region Constructor(s)

    /// <summary>
    ///     Initialize an instance of <see cref="PayStub" />
    /// </summary>
    public PayStub()
    {
    }

    #endregion

    #region Factory Method(s)

    /// <summary>
    ///     Convert the external data into a model
    /// </summary>
    /// <param name="data">An instance of <see cref="Api.PayStubResponse.Data" /></param>
    /// <returns>An instance of <see cref="PayStub" /></returns>
    public static PayStub FromExternal(Api.PayStubResponse.Data data)
    {
        // Fields map one to one except ManualCheck, which becomes a bool. Only a value equal to
        // the char 'Y' yields true. Any other value, including null, maps to false, so ManualCheck
        // is never null after this factory.
        return new PayStub
        {
            Id = data.id,
            StartDate = data.startDate,
            EndDate = data.endDate,
            Gross = data.gross,
            Net = data.netPay,
            Deductions = data.deductions,
            Taxes = data.taxes,
            DirectDepositAmount = data.directDeposit,
            VoucherNumber = data.voucherNumber,
            CheckAmount = data.checkAmount,
            CheckNumber = data.checkNumber,
            ManualCheck = 'Y'.Equals(data.manualCheck),
            Guid = data.guid,
            CostCenterId7 = data.costCenterId7,
            ReportId = data.manualCheckReportId,
            ReportUniqueName = data.manualCheckReportUniqueName,
            PayrollId = data.payrollId,
            StartDateStr = data.startDateStr,
            EndDateStr = data.endDateStr
        };
    }

    #endregion
}
