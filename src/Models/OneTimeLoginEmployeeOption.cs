/*
 * Holds one employee choice returned by a one-time-code login request as a bindable object; the
 * static factory copies the response entry into the generated properties.
 */
using static ObsaLia.Api;
using Maui.BindableProperty.Generator.Core;
using Microsoft.Maui.Controls;

namespace ObsaLia.Models;

public partial class OneTimeLoginEmployeeOption : BindableObject
{
    /// <summary>
    /// Copies the five response fields as they are, with no check or conversion, so any missing
    /// value carries straight into the bound properties.
    /// </summary>
    public static OneTimeLoginEmployeeOption FromExternal(RequestLoginWithOneTimeCodeResponse.EmployeeOptions options)
    {
        return new OneTimeLoginEmployeeOption
        {
            UserId = options.userId,
            CompanyId = options.companyId,
            CompanyName = options.companyName,
            FacilityName = options.facilityName,
            Phone = options.phone
        };

    }

    /// <summary>
    /// Parameterless constructor that the factory's object initializer relies on.
    /// </summary>
    public OneTimeLoginEmployeeOption()
    {

    }
    [AutoBindable]
    private readonly string? _userId;
    [AutoBindable]
    private readonly long? _companyId;
    [AutoBindable]
    private readonly string? _companyName;
    [AutoBindable]
    private readonly string? _facilityName;
    [AutoBindable]
    private readonly string? _phone;
}
