using ObsaLia.Models;

namespace ObsaLia.ViewModels;

public partial class ProfileDetailsViewModel : BindableObject
{
    [AutoBindable(DefaultValue = "true")] private readonly bool _isLoading;

    /// <summary>
    /// "N Changes Pending Review", or null to hide the banner.
    /// </summary>
    [AutoBindable] private readonly string? _warningMessage;

    /// <summary>
    /// The details last loaded; the editor is opened with these.
    /// </summary>
    [AutoBindable] private readonly ProfileDetails? _profileDetails;

    /// <summary>
    /// The page sets this as the grouped list's source once, so loading replaces its contents
    /// rather than the collection.
    /// </summary>
    public ObservableRangeCollection<DetailGroup> DetailGroups { get; } = new();

    /// <summary>
    /// Tells the page which row actions to offer besides copying: e-mail for Email, call and text
    /// for Phone, none for Text.
    /// </summary>
    public enum DetailType
    {
        Text,
        Phone,
        Email
    }

    /// <summary>
    /// One row: a title, its value (blank when the profile has none) and the row's icon.
    /// </summary>
    public record Detail(string Title, string? Value, string IconGlyph, DetailType Type);

    /// <summary>
    /// A group header (Name and IconGlyph) holding its rows.
    /// </summary>
    public class DetailGroup : List<Detail>
    {
        public string Name { get; }
        public string IconGlyph { get; }

        public DetailGroup(string name, string iconGlyph, IEnumerable<Detail> details) : base(details)
        {
            Name = name;
            IconGlyph = iconGlyph;
        }
    }

    /// <summary>
    /// Keeps the details and rebuilds the rows from them, every field shown even when blank; null
    /// clears the list.
    /// </summary>
    public void LoadProfileDetails(ProfileDetails? profileDetails)
    {
        ProfileDetails = profileDetails;
        if (profileDetails == null)
        {
            DetailGroups.Clear();
            return;
        }

        DetailGroups.ReplaceRange(new List<DetailGroup>
        {
            new("Personal", "\uf007", new List<Detail>
            {
                new("First Name", profileDetails.FirstName, "\uf007", DetailType.Text),
                new("Last Name", profileDetails.LastName, "\uf007", DetailType.Text),
                new("Date of Birth", profileDetails.BirthDate?.ToString("d"), "\uf1fd", DetailType.Text),
                new("Hire Date", profileDetails.HireDate?.ToString("d"), "\uf133", DetailType.Text),
            }),
            new("Address", "\uf5a0", new List<Detail>
            {
                new("Address (Line 1)", profileDetails.AddressLine1, "\uf5a0", DetailType.Text),
                new("Address (Line 2)", profileDetails.AddressLine2, "\uf5a0", DetailType.Text),
                new("City", profileDetails.City, "\uf5a0", DetailType.Text),
                new("State", profileDetails.State, "\uf5a0", DetailType.Text),
                new("Zipcode", profileDetails.Zipcode, "\uf5a0", DetailType.Text),
            }),
            new("Phone", "\uf095", new List<Detail>
            {
                new("Cell Phone Number", profileDetails.CellPhoneNumber, "\uf095", DetailType.Phone),
                new("Home Phone Number", profileDetails.HomePhoneNumber, "\uf095", DetailType.Phone),
                new("Work Phone Number", profileDetails.WorkPhoneNumber, "\uf095", DetailType.Phone),
            }),
            new("Email", "\uf0e0", new List<Detail>
            {
                new("Personal Email Address", profileDetails.PersonalEmailAddress, "@", DetailType.Email),
                new("Work Email Address", profileDetails.WorkEmailAddress, "@", DetailType.Email),
            }),
        });
    }
}
