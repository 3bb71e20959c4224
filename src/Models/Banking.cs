using System.Globalization;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Models;
using Common = Utility.Common;
using Validation = Utility.Validation;

public partial class Banking : BindableObject
{
    public long? Id { get; set; }
    /// <summary>
    /// An entry with no Id has not been saved to the server.
    /// </summary>
    public bool Exists => Id != null;
    /// <summary>
    /// Set for an account managed outside the app; the banking page then blocks adding and editing.
    /// </summary>
    public bool ControlledExternally { get; set; }

    #region Bindable properties

    [AutoBindable(BindingMode = BindingMode.TwoWay)]
    private readonly string _accountNumber;

    [AutoBindable(BindingMode = BindingMode.TwoWay)]
    private readonly string _routingNumber;

    /// <summary>
    /// True for checking, false for savings; null means not chosen.
    /// </summary>
    [AutoBindable(BindingMode = BindingMode.TwoWay)]
    private readonly bool? _isCheckingAccount;

    /// <summary>
    /// One of AllocationTypes, or null when not chosen.
    /// </summary>
    [AutoBindable(BindingMode = BindingMode.TwoWay)]
    private readonly AllocationTypeOption _allocationType;

    /// <summary>
    /// A percent (0.01 to 100) or a flat amount, depending on AllocationType.
    /// </summary>
    [AutoBindable(BindingMode = BindingMode.TwoWay)]
    private readonly double? _allocationAmount;

    #endregion

    /// <summary>
    /// Value is the code the server stores (sent as payrollAllocationType); Name is what the
    /// picker shows. Being a record, two options with the same code and name are equal.
    /// </summary>
    public record AllocationTypeOption(string Value, string Name);

    public static readonly AllocationTypeOption PercentAllocationType = new("P", "Percent");
    public static readonly AllocationTypeOption FlatAllocationType = new("F", "Flat Amount");
    public static readonly List<AllocationTypeOption> AllocationTypes = new() { PercentAllocationType, FlatAllocationType };

    /// <summary>
    /// A new object holding the same values. MemberwiseClone is not used: on a BindableObject it
    /// would share the property store, so editing the copy would edit the original too.
    /// </summary>
    public Banking ShallowCopy() => new()
    {
        Id = Id,
        ControlledExternally = ControlledExternally,
        AccountNumber = AccountNumber,
        RoutingNumber = RoutingNumber,
        IsCheckingAccount = IsCheckingAccount,
        AllocationType = AllocationType,
        AllocationAmount = AllocationAmount
    };

    /// <summary>
    /// Returns every failed rule at once; an empty list means the entry passed.
    /// </summary>
    public List<string> Validate()
    {
        var errors = new List<string>();

        // The lengths match the editor's field limits.
        if (string.IsNullOrWhiteSpace(AccountNumber))
        {
            errors.Add("Account number is empty");
        }
        else if (AccountNumber.Length < 4 || AccountNumber.Length > 17)
        {
            errors.Add("Account number must be 4 to 17 characters");
        }
        if (string.IsNullOrWhiteSpace(RoutingNumber))
        {
            errors.Add("Routing number is empty");
        }
        else if (!Validation.ValidateRoutingNumber(RoutingNumber))
        {
            errors.Add("Routing number is invalid");
        }
        if (IsCheckingAccount == null)
        {
            errors.Add("No account type selected");
        }
        if (AllocationType == null)
        {
            errors.Add("No allocation type selected");
        }
        if (AllocationAmount == null || AllocationAmount <= 0)
        {
            errors.Add("Allocation amount must be greater than zero");
        }
        else if (AllocationType == PercentAllocationType && AllocationAmount > 100)
        {
            errors.Add("Allocation percent is over 100");
        }

        return errors;
    }

    /// <summary>
    /// Reads the profile's bankingChoices: records split by '&amp;', fields by '#', in the order
    /// the editor sends them: id # account number # routing number # checking flag ('Y'/'N') #
    /// allocation type code # allocation amount # controlled-externally flag ('Y'/'N'). Missing
    /// or unreadable fields are left null (false for the last); a null or empty string gives an
    /// empty list.
    /// </summary>
    public static List<Banking> FromChoiceString(string? bankingChoices)
    {
        static string? Field(List<string> fields, int index) =>
            index < fields.Count && !string.IsNullOrWhiteSpace(fields[index]) ? fields[index].Trim() : null;

        static bool? Flag(string? value) => value?.ToUpperInvariant() switch
        {
            "Y" or "TRUE" => true,
            "N" or "FALSE" => false,
            _ => null
        };

        return Common.GetPartsListsFromChoicesString(bankingChoices, '&', '#')
            .Select(fields => new Banking
            {
                Id = long.TryParse(Field(fields, 0), NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) ? id : null,
                AccountNumber = Field(fields, 1),
                RoutingNumber = Field(fields, 2),
                IsCheckingAccount = Flag(Field(fields, 3)),
                AllocationType = AllocationTypes.FirstOrDefault(at => string.Equals(at.Value, Field(fields, 4), StringComparison.OrdinalIgnoreCase)),
                AllocationAmount = double.TryParse(Field(fields, 5), NumberStyles.Float, CultureInfo.InvariantCulture, out var amount) ? amount : null,
                ControlledExternally = Flag(Field(fields, 6)) == true
            })
            .ToList();
    }
}
