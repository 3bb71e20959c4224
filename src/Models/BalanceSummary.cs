using System.Globalization;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Models;

public partial class BalanceSummary : BindableObject
{
    [AutoBindable]
    private readonly long _accountId;
    [AutoBindable]
    private readonly string _description;
    [AutoBindable]
    private readonly double? _actualAmount;
    [AutoBindable]
    private readonly double? _availableAmount;

    public static BalanceSummary FromExternal(Api.GetBalancesResponse.BalanceItem balanceItem)
    {
        // The amounts arrive as text and are read with the invariant culture, so "12.5" is 12.5
        // on any device; a missing or unreadable amount stays null.
        static double? Parse(string? amount) =>
            double.TryParse(amount, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : null;

        return new BalanceSummary()
        {
            AccountId = balanceItem.accountId,
            Description = balanceItem.description,
            ActualAmount = Parse(balanceItem.actualAmount),
            AvailableAmount = Parse(balanceItem.availableAmount)
        };
    }
}
