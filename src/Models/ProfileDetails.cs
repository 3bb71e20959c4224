/*
 * Holds an employee's profile as bindable properties generated from the annotated fields below.
 * FromEmployeeProfile builds an instance from an EmployeeProfile, ShallowCopy gives a separate
 * object to edit without touching the source, and Validate returns readable messages for the data,
 * where an empty list means every check passed.
 */
using static ObsaLia.Api;
using Maui.BindableProperty.Generator.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaLia.Models;
using Validation = Utility.Validation;

public partial class ProfileDetails : BindableObject {

    /// <summary>
    /// The generator turns each annotated field into a public bindable property (FirstName and so
    /// on), which the rest of the class reads and sets.
    /// </summary>
    [AutoBindable]
    private readonly string? _firstName;
    [AutoBindable]
    private readonly string? _lastName;
    [AutoBindable]
    private readonly DateTime? _birthDate;
    [AutoBindable]
    private readonly DateTime? _hireDate;

    [AutoBindable]
    private readonly string? _addressLine1;
    [AutoBindable]
    private readonly string? _addressLine2;
    [AutoBindable]
    private readonly string? _city;
    [AutoBindable]
    private readonly string? _state;
    [AutoBindable]
    private readonly string? _zipcode;

    [AutoBindable]
    private readonly string? _cellPhoneNumber;
    [AutoBindable]
    private readonly string? _homePhoneNumber;
    [AutoBindable]
    private readonly string? _workPhoneNumber;

    [AutoBindable]
    private readonly string? _workEmailAddress;
    [AutoBindable]
    private readonly string? _personalEmailAddress;

    /// <summary>
    /// Null parts concatenate as empty strings, so FirstName "Ana" with a null LastName gives "Ana
    /// " with a trailing space.
    /// </summary>
    public string FullName { get => FirstName + " " + LastName; }

    public ProfileDetails() {

    }

    /// <summary>
    /// A new object holding the same values. MemberwiseClone is not used: on a BindableObject it
    /// would share the property store, so editing the copy would edit the original too.
    /// </summary>
    public ProfileDetails ShallowCopy() {
        // Every field is a string or a nullable DateTime, neither of which can be changed in
        // place, so sharing the values between copy and original is harmless.
        return new ProfileDetails() {
            FirstName = FirstName, LastName = LastName, BirthDate = BirthDate, HireDate = HireDate,
            AddressLine1 = AddressLine1, AddressLine2 = AddressLine2, City = City, State = State, Zipcode = Zipcode,
            CellPhoneNumber = CellPhoneNumber, HomePhoneNumber = HomePhoneNumber, WorkPhoneNumber = WorkPhoneNumber,
            WorkEmailAddress = WorkEmailAddress, PersonalEmailAddress = PersonalEmailAddress
        };
    }

    /// <summary>
    /// Checks all fields and gathers every failure instead of stopping at the first. Names,
    /// AddressLine1, City, State and Zipcode are required. Phones are checked only when filled in.
    /// Dates, AddressLine2 and emails are not checked.
    /// </summary>
    public List<string> Validate() {
        List<string> messages = new();

        if (string.IsNullOrWhiteSpace(FirstName))
            messages.Add("First name is empty");
        if (string.IsNullOrWhiteSpace(LastName))
            messages.Add("Last name is empty");
        if (string.IsNullOrWhiteSpace(AddressLine1))
            messages.Add("Address Line 1 is empty");
        if (string.IsNullOrWhiteSpace(City))
            messages.Add("City is empty");
        if (string.IsNullOrWhiteSpace(State))
            messages.Add("State is empty");
        if (string.IsNullOrWhiteSpace(Zipcode))
            messages.Add("Zipcode is empty");
        else {
            // Accepts 5 characters or 10 (ZIP+4 form), and only the first five must be digits:
            // "12345-6789" passes, "1234" fails on length, and "1234a" fails on format.
            if (Zipcode.Length != 5 && Zipcode.Length != 10)
                messages.Add("Zipcode is improper length");
            else if (Zipcode.Substring(0,5).Any(c => !char.IsDigit(c)))
                messages.Add("Zipcode is improperly formatted");
        }
        // A blank or whitespace phone number counts as absent, so it adds no message.
        if (!string.IsNullOrWhiteSpace(CellPhoneNumber) && !Validation.ValidatePhoneNumber(CellPhoneNumber, true))
            messages.Add("Cell phone number is improperly formatted");
        if (!string.IsNullOrWhiteSpace(HomePhoneNumber) && !Validation.ValidatePhoneNumber(HomePhoneNumber, true))
            messages.Add("Home phone number is improperly formatted");
        if (!string.IsNullOrWhiteSpace(WorkPhoneNumber) && !Validation.ValidatePhoneNumber(WorkPhoneNumber, true))
            messages.Add("Work phone number is improperly formatted");

        return messages;
    }

    public static ProfileDetails FromEmployeeProfile(EmployeeProfile employeeProfile) {
        return new ProfileDetails() {
            FirstName = employeeProfile.firstName,
            LastName = employeeProfile.lastName,
            BirthDate = employeeProfile.birthDate,
            HireDate = employeeProfile.rehireDate ?? employeeProfile.hireDate,
            AddressLine1 = employeeProfile.address1,
            AddressLine2 = employeeProfile.address2,
            City = employeeProfile.city,
            State = employeeProfile.state,
            Zipcode = employeeProfile.zipcode,
            CellPhoneNumber = employeeProfile.cellPhone,
            HomePhoneNumber = employeeProfile.homePhone,
            WorkPhoneNumber = employeeProfile.workPhone,
            WorkEmailAddress = employeeProfile.primaryEmail,
            PersonalEmailAddress = employeeProfile.secondaryEmail
		};
    }
}
