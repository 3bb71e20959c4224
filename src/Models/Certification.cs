/*
 * Holds one employee certification or license as a bindable object that views can edit through
 * two-way bindings. FromEmployeeProfile turns the flat API profile, which has four numbered
 * certification slots, into a list of these objects. Validate collects readable error messages for
 * a filled-in entry, and ShallowCopy gives a separate object to edit. The private attributed
 * fields carry no logic of their own: the rest of the class reads and writes the generated
 * properties named after them.
 */
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Models;

public partial class Certification : BindableObject
{
    public long? Id { get; set; }
    /// <summary>
    /// True only once an Id is set, as FromEmployeeProfile does for each slot it maps; an object
    /// made with new() and no Id reports false.
    /// </summary>
    public bool Exists => Id != null;
    public long? CompanyId { get; set; }
    public long? EmployeeOid { get; set; }

    #region Bindable properties

    /// <summary>
    /// Each field marked AutoBindable backs a generated bindable property with the underscore
    /// dropped and the first letter capitalised, so _type becomes Type. TwoWay lets edits made in
    /// the view flow back into this object.
    /// </summary>
    [AutoBindable(BindingMode = BindingMode.TwoWay)]
    private readonly CertificationType _type;

    [AutoBindable(BindingMode = BindingMode.TwoWay)]
    private readonly string _certificationNumber;

    /// <summary>
    /// Kept apart from CertificationDate. FromEmployeeProfile sets it from whether the source text
    /// is non-blank, so a text that fails to parse, such as "n/a", gives HasCertificationDate true
    /// while CertificationDate stays null.
    /// </summary>
    [AutoBindable(BindingMode = BindingMode.TwoWay)]
    private readonly bool? _hasCertificationDate;

    [AutoBindable(BindingMode = BindingMode.TwoWay)]
    private readonly DateTime? _certificationDate;

    [AutoBindable(BindingMode = BindingMode.TwoWay)]
    private readonly DateTime? _effectiveDate;

    [AutoBindable(BindingMode = BindingMode.TwoWay)]
    private readonly DateTime? _expirationDate;

    [AutoBindable(BindingMode = BindingMode.TwoWay)]
    private readonly string _notes;

    /// <summary>
    /// Records which profile slot the entry came from, 0 to 3, in FromEmployeeProfile.
    /// </summary>
    [AutoBindable(BindingMode = BindingMode.TwoWay)]
    private readonly int? _index;

    #endregion

    /// <summary>
    /// A new object holding the same values. MemberwiseClone is not used: on a BindableObject it
    /// would share the property store, so editing the copy would edit the original too.
    /// </summary>
    public Certification ShallowCopy() => new()
    {
        Id = Id,
        CompanyId = CompanyId,
        EmployeeOid = EmployeeOid,
        Type = Type,
        CertificationNumber = CertificationNumber,
        HasCertificationDate = HasCertificationDate,
        CertificationDate = CertificationDate,
        EffectiveDate = EffectiveDate,
        ExpirationDate = ExpirationDate,
        Notes = Notes,
        Index = Index
    };

    /// <summary>
    /// Runs every check instead of stopping at the first failure, so one call can return several
    /// messages. An empty list means the entry passed.
    /// </summary>
    public List<string> Validate()
    {
        var errors = new List<string>();

        // Type can be null here when FromEmployeeProfile found no matching type for slot one.
        if (Type == null)
        {
            errors.Add("No certification type selected");
        }
        // A number made only of spaces counts as empty.
        if (string.IsNullOrWhiteSpace(CertificationNumber))
        {
            errors.Add("Certification/License Number is empty");
        }
        // Looks at the parsed date, not HasCertificationDate, so a non-blank date text that failed
        // to parse still fails here.
        if (CertificationDate == null)
        {
            errors.Add("Certification date is empty");
        }
        // The range is checked only when both dates are set. The comparison is strict, so an
        // expiration on the same day as the effective date passes and one a day earlier fails.
        if (EffectiveDate != null && ExpirationDate != null && ExpirationDate.Value < EffectiveDate.Value)
        {
            errors.Add("Expiration date before effective date");
        }

        return errors;
    }

    /// <summary>
    /// Being a record, two instances with the same Id and Description compare equal.
    /// </summary>
    public record CertificationType(long Id, string Description);

    /// <summary>
    /// Maps the slots in the fixed order One to Four and skips any slot whose id is not above zero,
    /// so Index can have gaps: slots one and three alone give Index 0 and 2. Date texts go through
    /// DateTime.TryParse with the current culture, and text that is null or unparsable becomes
    /// null.
    /// </summary>
    public static List<Certification> FromEmployeeProfile(Api.EmployeeProfile employeeProfile,
        List<CertificationType> certificationTypes)
    {
        var certifications = new List<Certification>();

        if (employeeProfile.employeeCertificationOneId > 0)
        {
            // Slot one uses SingleOrDefault, so a type id with no match gives a null Type for
            // Validate to report. Two matching types still throw.
            var certificationType = certificationTypes.SingleOrDefault(ct => ct.Id == employeeProfile.certificationLicenseTypeOne);
            certifications.Add(new()
            {
                Id = employeeProfile.employeeCertificationOneId,
                CompanyId = employeeProfile.companyId,
                EmployeeOid = employeeProfile.employeeOid,
                Type = certificationType,
                CertificationNumber = employeeProfile.certificationLicenseNumberOne,
                CertificationDate = DateTime.TryParse(employeeProfile.certificationLicenseOriginalDateOne, out var original) ? original : null,
                HasCertificationDate = !string.IsNullOrWhiteSpace(employeeProfile.certificationLicenseOriginalDateOne),
                EffectiveDate = DateTime.TryParse(employeeProfile.certificationLicenseEffectiveDateOne, out var effective) ? effective : null,
                ExpirationDate = DateTime.TryParse(employeeProfile.certificationLicenseExpirationDateOne, out var expiration) ? expiration : null,
                Notes = employeeProfile.certificationLicenseNotesOne,
                Index = 0
            });
        }
        if (employeeProfile.employeeCertificationTwoId > 0)
        {
            // Slots two to four use Single, which throws InvalidOperationException when
            // certificationTypes has no type with the slot's id or has more than one.
            certifications.Add(new()
            {
                Id = employeeProfile.employeeCertificationTwoId,
                CompanyId = employeeProfile.companyId,
                EmployeeOid = employeeProfile.employeeOid,
                Type = certificationTypes.Single(ct => ct.Id == employeeProfile.certificationLicenseTypeTwo),
                CertificationNumber = employeeProfile.certificationLicenseNumberTwo,
                CertificationDate = DateTime.TryParse(employeeProfile.certificationLicenseOriginalDateTwo, out var original) ? original : null,
                HasCertificationDate = !string.IsNullOrWhiteSpace(employeeProfile.certificationLicenseOriginalDateTwo),
                EffectiveDate = DateTime.TryParse(employeeProfile.certificationLicenseEffectiveDateTwo, out var effective) ? effective : null,
                ExpirationDate = DateTime.TryParse(employeeProfile.certificationLicenseExpirationDateTwo, out var expiration) ? expiration : null,
                Notes = employeeProfile.certificationLicenseNotesTwo,
                Index = 1
            });
        }
        if (employeeProfile.employeeCertificationThreeId > 0)
        {
            certifications.Add(new()
            {
                Id = employeeProfile.employeeCertificationThreeId,
                CompanyId = employeeProfile.companyId,
                EmployeeOid = employeeProfile.employeeOid,
                Type = certificationTypes.Single(ct => ct.Id == employeeProfile.certificationLicenseTypeThree),
                CertificationNumber = employeeProfile.certificationLicenseNumberThree,
                CertificationDate = DateTime.TryParse(employeeProfile.certificationLicenseOriginalDateThree, out var original) ? original : null,
                HasCertificationDate = !string.IsNullOrWhiteSpace(employeeProfile.certificationLicenseOriginalDateThree),
                EffectiveDate = DateTime.TryParse(employeeProfile.certificationLicenseEffectiveDateThree, out var effective) ? effective : null,
                ExpirationDate = DateTime.TryParse(employeeProfile.certificationLicenseExpirationDateThree, out var expiration) ? expiration : null,
                Notes = employeeProfile.certificationLicenseNotesThree,
                Index = 2
            });
        }
        if (employeeProfile.employeeCertificationFourId > 0)
        {
            certifications.Add(new()
            {
                Id = employeeProfile.employeeCertificationFourId,
                CompanyId = employeeProfile.companyId,
                EmployeeOid = employeeProfile.employeeOid,
                Type = certificationTypes.Single(ct => ct.Id == employeeProfile.certificationLicenseTypeFour),
                CertificationNumber = employeeProfile.certificationLicenseNumberFour,
                CertificationDate = DateTime.TryParse(employeeProfile.certificationLicenseOriginalDateFour, out var original) ? original : null,
                HasCertificationDate = !string.IsNullOrWhiteSpace(employeeProfile.certificationLicenseOriginalDateFour),
                EffectiveDate = DateTime.TryParse(employeeProfile.certificationLicenseEffectiveDateFour, out var effective) ? effective : null,
                ExpirationDate = DateTime.TryParse(employeeProfile.certificationLicenseExpirationDateFour, out var expiration) ? expiration : null,
                Notes = employeeProfile.certificationLicenseNotesFour,
                Index = 3
            });
        }

        // Returns an empty list when no slot has a positive id.
        return certifications;
    }
}
