// Stand-in for the mobile API server: pay stubs, W2s and their documents, small PDFs made from the
// record that the report query names.
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;

namespace MobileApi;

public static class Pay
{
    static IEnumerable<JsonObject> Mine(Call call, string list)
        => call.State.List(list).Select(x => x!.AsObject()).Where(x => (long)x["employeeOid"]! == (long)call.Employee!["oid"]!);

    static DateTime Date(JsonObject record, string name) => DateTime.Parse((string)record[name]!, CultureInfo.InvariantCulture);

    static string Day(DateTime date) => date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);

    static decimal Amount(JsonObject record, string name) => (decimal?)record[name] ?? 0;

    static string Money(JsonObject record, string name) => "$" + Amount(record, name).ToString("N2", CultureInfo.InvariantCulture);

    static (DateTime start, DateTime end) TaxYear(JsonObject w2) => (new DateTime((int)w2["taxYear"]!, 1, 1), new DateTime((int)w2["taxYear"]!, 12, 31));

    /// <summary>The caller's pay stubs, newest first; with a reportQueryString, the document it names.</summary>
    [Endpoint("MobileGetPayStubs")]
    static object GetPayStubs(Call call)
    {
        if (call.Str("reportQueryString") is { } query)
        {
            return Document(call, query);
        }
        var paystubs = Mine(call, "payStubs").OrderByDescending(s => Date(s, "startDate")).Select(s => new
        {
            id = (long)s["id"]!,
            companyId = (long)call.Employee!["companyId"]!,
            costCenterId7 = (long?)s["costCenterId7"],
            startDate = Date(s, "startDate"),
            endDate = Date(s, "endDate"),
            startDateStr = Day(Date(s, "startDate")),
            endDateStr = Day(Date(s, "endDate")),
            gross = Amount(s, "gross"),
            deductions = Amount(s, "deductions"),
            taxes = Amount(s, "taxes"),
            netPay = Amount(s, "netPay"),
            directDeposit = Amount(s, "directDeposit"),
            voucherNumber = (string?)s["voucherNumber"],
            checkAmount = Amount(s, "checkAmount"),
            checkNumber = (string?)s["checkNumber"],
            manualCheck = (string?)s["manualCheck"] ?? "N",
            isVoided = (string?)s["isVoided"] ?? "N",
            guid = (string)s["guid"]!,
            payrollId = (long)s["payrollId"]!,
            manualCheckReportId = (long)s["manualCheckReportId"]!,
            manualCheckReportUniqueName = (string?)s["manualCheckReportUniqueName"],
        }).ToList();
        return new { meta = Call.Meta(), paystubs };
    }

    [Endpoint("MobileGetW2s")]
    static object GetW2s(Call call)
    {
        var w2s = Mine(call, "w2s").OrderByDescending(w => (int)w["taxYear"]!).Select(w => new
        {
            id = (long)w["id"]!,
            costCenterId7 = (long)w["costCenterId7"]!,
            taxYear = (int)w["taxYear"]!,
            versionNumber = (int)w["versionNumber"]!,
            startEndDateStr = $"{Day(TaxYear(w).start)} - {Day(TaxYear(w).end)}",
            guid = (string)w["guid"]!,
            w2Report = (long?)w["w2Report"],
            w2ReportUniqueName = (string?)w["w2ReportUniqueName"],
            w2cReport = (long?)w["w2cReport"],
            w2cReportUniqueName = (string?)w["w2cReportUniqueName"],
            startDate = TaxYear(w).start,
            endDate = TaxYear(w).end,
        }).ToList();
        return new { meta = Call.Meta(), w2s };
    }

    /// <summary>
    /// The query the app builds (Api.GetReportQueryString): the caller's company and user, the report,
    /// the dates, and companyReportOptions "k:v,k:v" naming a stub (employeePayrollId, payrollId) or a
    /// W2 (taxW2Id), each with its guid and report uniqueName.
    /// </summary>
    static object Document(Call call, string query)
    {
        var q = query.Split('&').Select(p => p.Split('=', 2)).Where(p => p.Length == 2)
            .GroupBy(p => p[0]).ToDictionary(g => g.Key, g => Uri.UnescapeDataString(g.First()[1]));
        var options = q.GetValueOrDefault("companyReportOptions", "").Split(',').Select(o => o.Split(':', 2)).Where(o => o.Length == 2)
            .ToDictionary(o => o[0], o => o[1]);
        bool Is(JsonNode? node, string? value) => node is not null && string.Equals(node.ToString(), value, StringComparison.OrdinalIgnoreCase);
        bool Same(DateTime date, string key) => DateTime.TryParse(q.GetValueOrDefault(key), CultureInfo.InvariantCulture, out var d) && d == date;
        var employee = call.Employee!;
        var name = $"{employee["firstName"]} {employee["lastName"]}, {call.State.Company((long)employee["companyId"]!)["name"]}";
        var reportId = q.GetValueOrDefault("reportId");
        var uniqueName = options.GetValueOrDefault("uniqueName");
        List<string>? lines = null;
        if (Is(employee["companyId"], q.GetValueOrDefault("companyId")) && Is(employee["userId"], q.GetValueOrDefault("userId")))
        {
            if (options.TryGetValue("taxW2Id", out var w2Id))
            {
                var w2 = Mine(call, "w2s").FirstOrDefault(w => Is(w["id"], w2Id) && Is(w["guid"], options.GetValueOrDefault("guid"))
                    && Same(TaxYear(w).start, "startDate") && Same(TaxYear(w).end, "endDate"));
                var corrected = w2 is not null && Is(w2["w2cReport"], reportId) && Is(w2["w2cReportUniqueName"], uniqueName);
                if (w2 is not null && (corrected || Is(w2["w2Report"], reportId) && Is(w2["w2ReportUniqueName"], uniqueName)))
                {
                    lines = new()
                    {
                        corrected ? $"Form W-2c Corrected Wage and Tax Statement {w2["taxYear"]}" : $"Form W-2 Wage and Tax Statement {w2["taxYear"]}",
                        name,
                        $"Period: {Day(TaxYear(w2).start)} - {Day(TaxYear(w2).end)}",
                        $"Wages, tips, other compensation: {Money(w2, "wages")}",
                        $"Federal income tax withheld: {Money(w2, "federalTax")}",
                        $"Social security tax withheld: {Money(w2, "socialSecurityTax")}",
                        $"Medicare tax withheld: {Money(w2, "medicareTax")}",
                    };
                }
            }
            else
            {
                var stub = Mine(call, "payStubs").FirstOrDefault(s => Is(s["id"], options.GetValueOrDefault("employeePayrollId"))
                    && Is(s["payrollId"], options.GetValueOrDefault("payrollId")) && Is(s["guid"], options.GetValueOrDefault("guid"))
                    && Is(s["manualCheckReportId"], reportId) && Is(s["manualCheckReportUniqueName"], uniqueName)
                    && Same(Date(s, "startDate"), "startDate") && Same(Date(s, "endDate"), "endDate"));
                if (stub is not null)
                {
                    lines = new()
                    {
                        "Pay Stub",
                        name,
                        $"Period: {Day(Date(stub, "startDate"))} - {Day(Date(stub, "endDate"))}",
                        $"Gross pay: {Money(stub, "gross")}",
                        $"Deductions: {Money(stub, "deductions")}",
                        $"Taxes: {Money(stub, "taxes")}",
                        $"Net pay: {Money(stub, "netPay")}",
                    };
                    if (Amount(stub, "directDeposit") > 0) lines.Add($"Direct deposit #{stub["voucherNumber"]}: {Money(stub, "directDeposit")}");
                    if (Amount(stub, "checkAmount") > 0) lines.Add($"Check #{stub["checkNumber"]}: {Money(stub, "checkAmount")}");
                }
            }
        }
        return lines is null
            ? new { meta = Call.Meta(false, "Report not found"), document = (byte[]?)null }
            : new { meta = Call.Meta(), document = (byte[]?)Pdf(lines) };
    }

    /// <summary>A one-page PDF 1.4 showing the lines in Helvetica, with an xref of byte offsets.</summary>
    static byte[] Pdf(IEnumerable<string> lines)
    {
        var text = "BT /F1 12 Tf 16 TL 72 720 Td "
            + string.Join(" T* ", lines.Select(l => "(" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj")) + " ET";
        string[] objects =
        [
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            $"<< /Length {text.Length} >>\nstream\n{text}\nendstream",
        ];
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        foreach (var (body, i) in objects.Select((o, i) => (o, i)))
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{body}\nendobj\n");
        }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        offsets.ForEach(o => pdf.Append($"{o:D10} 00000 n \n"));
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }
}
