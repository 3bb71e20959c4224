using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Models;
using Validation = Utility.Validation;

public partial class EmergencyContact : BindableObject
{
    public long? Id { get; set; }
    /// <summary>
    /// An entry with no Id has not been saved to the server.
    /// </summary>
    public bool Exists => Id != null;

    #region Bindable properties

    [AutoBindable(BindingMode = BindingMode.TwoWay)]
    private readonly string _firstName;

    [AutoBindable(BindingMode = BindingMode.TwoWay)]
    private readonly string _lastName;

    [AutoBindable(BindingMode = BindingMode.TwoWay)]
    private readonly string _phoneNumber;

    [AutoBindable(BindingMode = BindingMode.TwoWay)]
    private readonly string _alternatePhoneNumber;

    [AutoBindable(BindingMode = BindingMode.TwoWay)]
    private readonly RelationshipType _relationship;

    /// <summary>
    /// The profile slot, 0 or 1; null for a contact not yet given a slot.
    /// </summary>
    [AutoBindable(BindingMode = BindingMode.TwoWay)]
    private readonly int? _index;

    #endregion

    /// <summary>
    /// First and last name with one space between; a missing part is left out.
    /// </summary>
    public string Name => $"{FirstName} {LastName}".Trim();

    /// <summary>
    /// A new object holding the same values. MemberwiseClone is not used: on a BindableObject it
    /// would share the property store, so editing the copy would edit the original too.
    /// </summary>
    public EmergencyContact ShallowCopy() => new()
    {
        Id = Id,
        FirstName = FirstName,
        LastName = LastName,
        PhoneNumber = PhoneNumber,
        AlternatePhoneNumber = AlternatePhoneNumber,
        Relationship = Relationship,
        Index = Index
    };

    /// <summary>
    /// Returns every failed rule at once; an empty list means the entry passed.
    /// </summary>
    public List<string> Validate()
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(FirstName))
        {
            errors.Add("First name is empty");
        }
        if (string.IsNullOrWhiteSpace(LastName))
        {
            errors.Add("Last name is empty");
        }
        // The phone number is required; the alternate one is checked only when filled in.
        if (string.IsNullOrWhiteSpace(PhoneNumber))
        {
            errors.Add("Phone number is empty");
        }
        else if (!Validation.ValidatePhoneNumber(PhoneNumber, false))
        {
            errors.Add("Phone number is improperly formatted");
        }
        if (!string.IsNullOrWhiteSpace(AlternatePhoneNumber) && !Validation.ValidatePhoneNumber(AlternatePhoneNumber, true))
        {
            errors.Add("Alternate phone number is improperly formatted");
        }
        if (Relationship == null)
        {
            errors.Add("No relationship type selected");
        }

        return errors;
    }

    public record RelationshipType(long Id, string Name);

    public static List<EmergencyContact> FromEmployeeProfile(Api.EmployeeProfile employeeProfile,
        List<RelationshipType> relationshipTypes)
    {
        var emergencyContacts = new List<EmergencyContact>();

        // A slot is read only when its id is above zero, so the result holds zero to two entries,
        // and Index keeps the profile slot (0 or 1) even when slot one is empty. An unknown
        // relationship id gives a null Relationship, which Validate reports.
        if (employeeProfile.emergencyContactIdOne > 0)
        {
            emergencyContacts.Add(new()
            {
                Id = employeeProfile.emergencyContactIdOne,
                FirstName = employeeProfile.emergencyContactFirstNameOne,
                LastName = employeeProfile.emergencyContactLastNameOne,
                PhoneNumber = employeeProfile.emergencyContactPhoneNumberOne,
                AlternatePhoneNumber = employeeProfile.emergencyContactPhoneNumber2One,
                Relationship = relationshipTypes.SingleOrDefault(rt => rt.Id == employeeProfile.emergencyContactRelationshipIdOne),
                Index = 0
            });
        }
        if (employeeProfile.emergencyContactIdTwo > 0)
        {
            emergencyContacts.Add(new()
            {
                Id = employeeProfile.emergencyContactIdTwo,
                FirstName = employeeProfile.emergencyContactFirstNameTwo,
                LastName = employeeProfile.emergencyContactLastNameTwo,
                PhoneNumber = employeeProfile.emergencyContactPhoneNumberTwo,
                AlternatePhoneNumber = employeeProfile.emergencyContactPhoneNumber2Two,
                Relationship = relationshipTypes.SingleOrDefault(rt => rt.Id == employeeProfile.emergencyContactRelationshipIdTwo),
                Index = 1
            });
        }

        return emergencyContacts;
    }
}
