/*
 * Tests the profile screens against in-process server JSON. Edits never change the profile
 * directly: each submit adds an entry to the server's "changes" list, and the page then reports "N
 * Changes Pending Review" through its WarningMessage. The helpers open the details page and wait
 * for it to load, find a detail row by title, fill text, number and picker fields by their titles,
 * wait for alerts newer than a known count, and filter pending changes by type. Approve copies one
 * change onto employee 501 and removes it, standing in for an approver, so limits on entry counts
 * can be reached within a test.
 */
using System.Text.Json.Nodes;
using MobileApi;
using ObsaLia.Host;
using ObsaLia.Models;
using ObsaLia.ViewModels;
using ObsaLia.Views;
using ObsaLia.Views.Component;

namespace ObsaLia.Tests;

// Profile: details, row actions, editing, photo, bank accounts, certifications, emergency contacts.
public class ProfileTests
{
    static async Task<ProfileDetailsPage> Details(PhoneHost host)
    {
        // Without a leading "//" the route is relative, so the details page is pushed onto the
        // current stack.
        await host.GoTo("ProfileDetailsPage");
        var page = await host.WaitForPage<ProfileDetailsPage>();
        await host.WaitFor(() => !((ProfileDetailsViewModel)page.BindingContext).IsLoading, what: "details loaded");
        return page;
    }

    /// <summary>
    /// DetailGroup is enumerated as its Detail rows, and the groups are flattened into one
    /// sequence; Single throws if the title is missing or appears twice.
    /// </summary>
    static ProfileDetailsViewModel.Detail Row(PhoneHost host, string title)
        => ((IEnumerable<ProfileDetailsViewModel.DetailGroup>)host.Find<CollectionView>()!.ItemsSource).SelectMany(g => g).Single(d => d.Title == title);

    /// <summary>
    /// Reflection lets one helper read WarningMessage from any of the profile view models; the !
    /// throws if a page's binding context lacks that property.
    /// </summary>
    static string? Warning(Page page) => (string?)page.BindingContext.GetType().GetProperty("WarningMessage")!.GetValue(page.BindingContext);

    static Task Tap(PhoneHost host, string toolbarItem) => host.Tap(host.Find<ToolbarItem>(t => t.Text == toolbarItem)!);

    static async Task Type(PhoneHost host, string title, string text)
        => await host.Enter(await host.Run(() => PhoneHost.Descendants(host.Find<View>(v => v is TextField t && t.Title == title || v is NumberField n && n.Title == title)).OfType<Entry>().First()), text);

    /// <summary>Edits the cell phone on the details editor and submits it: a pending change.</summary>
    public static async Task<ProfileDetailsPage> RequestCellPhoneChange(PhoneHost host, string phone)
    {
        var page = await Details(host);
        await Tap(host, "Edit");
        await host.WaitForPage<ProfileDetailsEditorPage>();
        await Type(host, "Cell Phone Number", phone);
        await Tap(host, "Submit");
        await host.WaitFor(() => host.Alerts.FirstOrDefault(a => a.Title == "Update Succeeded"), what: "the change sent");
        // Comparing CurrentPage with page makes sure the warning is read only after the editor has
        // closed and the details page is showing again.
        await host.WaitFor(() => host.CurrentPage == page && Warning(page) == "1 Changes Pending Review", what: "one pending change");
        return page;
    }

    static async Task Pick(PhoneHost host, string title, Func<object, bool> item)
    {
        var picker = await host.Run(() => PhoneHost.Descendants(host.Find<PickerField>(p => p.Title == title)).OfType<Picker>().First());
        // First(item) throws if no picker item satisfies the predicate.
        await host.Select(picker, picker.ItemsSource.Cast<object>().First(item));
    }

    static async Task<ObsaLia.Host.Alert> AlertAfter(PhoneHost host, int seen, string title)
        => await host.WaitFor(() => host.Alerts.Skip(seen).FirstOrDefault(a => a.Title == title), what: title);

    static List<JsonObject> Changes(ServerState server, string itemType)
        => server.List("changes").Select(c => c!.AsObject()).Where(c => (string?)c["itemType"] == itemType).ToList();

    /// <summary>What the approver's approval does: the change's keys set on the employee, the change gone.</summary>
    static void Approve(ServerState server, JsonObject change)
    {
        foreach (var (key, value) in change["apply"]!.AsObject())
            server.Employee(501)![key] = value?.DeepClone();
        // Removing the change also lowers the pending count the page reports.
        server.List("changes").Remove(change);
    }

    [Fact]
    public async Task DetailsShowTheProfileInGroupsWithThePhotoAndRefreshReloads()
    {
        var server = TestApp.Server;
        using var host = await TestApp.StartSignedIn();
        var page = await Details(host);
        var groups = (IEnumerable<ProfileDetailsViewModel.DetailGroup>)host.Find<CollectionView>()!.ItemsSource;
        Assert.Equal(new[] { "Personal", "Address", "Phone", "Email" }, groups.Select(g => g.Name));
        Assert.Equal("Springfield", Row(host, "City").Value);
        Assert.Equal("5551234567", Row(host, "Cell Phone Number").Value);
        var photo = (FileImageSource)page.FindByName<Image>("UserImage").Source;
        // The photo file the page shows must hold exactly the bytes decoded from the server's
        // stored base64 data.
        Assert.Equal(Convert.FromBase64String((string)server.List("photos").Single(p => (long)p!["employeeOid"]! == 501)!["data"]!), File.ReadAllBytes(photo.File));
        // No pending changes means no warning at all, not a zero count.
        Assert.Null(Warning(page));

        server.Employee(501)!["city"] = "Chicago";
        await Tap(host, "Refresh");
        // Only the server JSON changed, so the new city can appear only through a reload.
        await host.WaitFor(() => Row(host, "City").Value == "Chicago" && !((ProfileDetailsViewModel)page.BindingContext).IsLoading, what: "the reloaded city");

        // Once the session ends, the next refresh must raise a load-error alert and still
        // re-enable the Refresh item.
        TestApp.EndSession(server);
        await Tap(host, "Refresh");
        await AlertAfter(host, 0, "Profile Load Error");
        await host.WaitFor(() => !((ProfileDetailsViewModel)page.BindingContext).IsLoading && host.Find<ToolbarItem>(t => t.Text == "Refresh")!.IsEnabled, what: "refresh enabled again");
    }

    [Fact]
    public async Task RowActionsCopyEmailCallAndText()
    {
        _ = TestApp.Server;
        using var host = await TestApp.StartSignedIn();
        await Details(host);
        var list = host.Find<CollectionView>()!;

        // The answer is queued before the selection so the action sheet it raises picks it
        // straight away.
        host.AlertAnswers.Enqueue("Copy to Clipboard");
        await host.Select(list, Row(host, "Zipcode"));
        await host.WaitFor(() => host.Toasts.Contains("Copied Zipcode to clipboard"), what: "the toast");
        Assert.Equal("62701", host.Device.ClipboardText);

        host.AlertAnswers.Enqueue("Send Email to Address");
        await host.Select(list, Row(host, "Work Email Address"));
        host.AlertAnswers.Enqueue("Call Phone Number");
        await host.Select(list, Row(host, "Home Phone Number"));
        host.AlertAnswers.Enqueue("Text Phone Number");
        await host.Select(list, Row(host, "Home Phone Number"));
        // The pattern returns the list only once it holds exactly three requests and null
        // otherwise, which keeps the wait going.
        var sent = await host.WaitFor(() => host.Requests.Where(r => r.Kind is "Email" or "PhoneDialer" or "Sms").ToList() is { Count: 3 } l ? l : null, what: "three requests");
        Assert.Equal(new[] { "Email", "PhoneDialer", "Sms" }, sent.Select(r => r.Kind));
        Assert.Equal("jane.doe@acmehealth.example", ((EmailMessage)sent[0].Data!).To.Single());
        // Both the call and the text request must carry the home phone number.
        Assert.All(sent.Skip(1), r => Assert.Contains("5552223333", r.Text));
    }

    [Fact]
    public async Task EditingDetailsSendsAPendingChangeAndAnInvalidZipOrPhoneIsRefused()
    {
        var server = TestApp.Server;
        using var host = await TestApp.StartSignedIn();
        var page = await Details(host);
        await Tap(host, "Edit");
        await host.WaitForPage<ProfileDetailsEditorPage>();

        // "627" is too short and "555-1234" has a dash; both errors come back in one message, one
        // per line, zip first.
        await Type(host, "Zipcode", "627");
        await Type(host, "Cell Phone Number", "555-1234");
        await Tap(host, "Submit");
        var refused = await AlertAfter(host, 0, "Validation Failed");
        Assert.Equal("Zipcode is improper length\nCell phone number is improperly formatted", refused.Message);
        // A refused submit sends nothing to the server.
        Assert.Empty(server.List("changes"));
        // Leaving the editor without a valid submit must leave the shown zipcode as it was.
        await host.GoTo("..");
        await host.WaitFor(() => host.CurrentPage == page && !((ProfileDetailsViewModel)page.BindingContext).IsLoading, what: "back on the details");
        Assert.Equal("62701", Row(host, "Zipcode").Value);

        await Tap(host, "Edit");
        await host.WaitForPage<ProfileDetailsEditorPage>();
        await Type(host, "Zipcode", "62702");
        await Type(host, "Cell Phone Number", "5550001111");
        await Tap(host, "Submit");
        // Skipping one alert ignores the earlier "Validation Failed", so only a new "Update
        // Succeeded" counts.
        await AlertAfter(host, 1, "Update Succeeded");
        await host.WaitFor(() => host.CurrentPage == page && Warning(page) == "1 Changes Pending Review", what: "one pending change");
        // The details still show the old zipcode, since the change is only pending review.
        Assert.Equal("62701", Row(host, "Zipcode").Value);
        var change = Changes(server, "ChangeEmployee").Single();
        // The change's apply object holds just the edited keys, zipcode before cellPhone; the
        // string comparison also fixes that order.
        Assert.Equal("""{"zipcode":"62702","cellPhone":"5550001111"}""", change["apply"]!.ToJsonString());
    }

    [Fact]
    public async Task ChangingThePhotoUploadsItAndShowsIt()
    {
        var server = TestApp.Server;
        using var host = await TestApp.StartSignedIn();
        var details = await Details(host);
        // Tapping the photo opens the photo page, where picking an existing photo yields
        // PhoneDevice.Png from the simulated device.
        await host.Tap(details.FindByName<Image>("UserImage"));
        await host.WaitForPage<ProfileDetailsPhotoPage>();
        await host.Tap(host.Find<Button>(b => b.Text == "Pick Existing Photo")!);
        await host.WaitFor(() => host.Toasts.Contains("Image Updated Successfully"), what: "the toast");

        var photo = server.List("photos").Single(p => (long)p!["employeeOid"]! == 501)!;
        Assert.Equal(Convert.ToBase64String(PhoneDevice.Png), (string?)photo["data"]);
        var shown = host.Find<ImagePicker>()!.ImagePath;
        // The shown file's path includes the guid the server gave the uploaded photo.
        Assert.Contains((string)photo["guid"]!, shown);
        Assert.Equal(PhoneDevice.Png, File.ReadAllBytes(shown));

        await host.GoTo("..");
        // Back on the details, the image must point at the same file the photo page showed.
        await host.WaitFor(() => host.CurrentPage == details && ((FileImageSource)details.FindByName<Image>("UserImage").Source).File == shown, what: "the new photo on the details");
    }

    [Fact]
    public async Task BankAccountsListAddAndEditAndTheSameNumberTwiceIsRefused()
    {
        var server = TestApp.Server;
        using var host = await TestApp.StartSignedIn();
        await host.GoTo("//ProfileBankingPage");
        var page = await host.WaitForPage<ProfileBankingPage>();
        var accounts = ((BankAccountsViewModel)page.BindingContext).BankAccounts;
        await host.WaitFor(() => accounts.SingleOrDefault()?.AccountNumber == "40012345", what: "the account");

        await Tap(host, "Add");
        await host.WaitForPage<ProfileBankingEditorPage>();
        await Type(host, "Account Number", "55667788");
        // This routing number is the existing account's, so the submit is refused and no change is
        // sent.
        await Type(host, "Routing Number", "011000015");
        await Pick(host, "Allocation Type", t => t == Banking.FlatAllocationType);
        await Type(host, "Allocation Amount", "200");
        await Tap(host, "Submit");
        var refused = await AlertAfter(host, 0, "Update Error");
        Assert.Equal("Cannot have two accounts which use the same Account and/or Routing number", refused.Message);
        Assert.Empty(server.List("changes"));

        // Only the routing number is retyped; the other fields keep their entered values.
        await Type(host, "Routing Number", "021000021");
        await Tap(host, "Submit");
        await AlertAfter(host, 0, "Update Succeeded");
        await host.WaitFor(() => host.CurrentPage == page && Warning(page) == "1 Changes Pending Review", what: "one pending change");
        // The change carries the whole set of accounts: the existing entry unchanged, then the new
        // one after '&', whose leading field may be any digits.
        Assert.Matches(@"^3001#40012345#011000015#Y#P#100#N&\d+#55667788#021000021#Y#F#200#N$", (string?)Changes(server, "ChangeEmployeeBanking")[0]["apply"]!["bankingChoices"]);

        // The list still holds only the original account while the addition is pending.
        await host.WaitFor(() => accounts.Count == 1);
        await host.Select(host.Find<CollectionView>()!, accounts[0]);
        await host.WaitForPage<ProfileBankingEditorPage>();
        // Changing the percent from 100 to 50 turns "#P#100#" into "#P#50#" in this account's
        // entry, and this second change carries only that entry.
        await Type(host, "Allocation Percent", "50");
        await Tap(host, "Submit");
        await host.WaitFor(() => host.CurrentPage == page && Warning(page) == "2 Changes Pending Review", what: "two pending changes");
        Assert.Equal("3001#40012345#011000015#Y#P#50#N", (string?)Changes(server, "ChangeEmployeeBanking")[1]["apply"]!["bankingChoices"]);
        Assert.Equal("40012345", accounts.Single().AccountNumber);
    }

    [Fact]
    public async Task CertificationsListAddAndEditAndAFifthIsRefused()
    {
        var server = TestApp.Server;
        // Removing the third certification's expiration date makes it load with a null
        // ExpirationDate, checked below.
        server.Employee(501)!.Remove("certificationLicenseExpirationDateThree");
        using var host = await TestApp.StartSignedIn();
        await host.GoTo("//ProfileCertificationsPage");
        var page = await host.WaitForPage<ProfileCertificationsPage>();
        var certifications = ((CertificationsViewModel)page.BindingContext).Certifications;
        await host.WaitFor(() => certifications.Count == 3, what: "three certifications");
        Assert.Equal("RN-448120", certifications[0].CertificationNumber);
        Assert.Null(certifications[2].ExpirationDate);

        async Task Add()
        {
            await Tap(host, "Add");
            await host.WaitForPage<ProfileCertificationsEditorPage>();
            await Pick(host, "Type", t => ((Certification.CertificationType)t).Description == "Advanced Cardiac Life Support");
            await Type(host, "Certification/License Number", "ACLS-1001");
            await Tap(host, "Submit");
        }
        await Add();
        await host.WaitFor(() => host.CurrentPage == page && Warning(page) == "1 Changes Pending Review", what: "one pending change");
        var added = Changes(server, "ChangeEmployeeCertification").Single();
        // The new certification goes into the fourth slot's keys, since three slots are already
        // filled.
        Assert.Equal(4, (long)added["apply"]!["certificationLicenseTypeFour"]!);
        Assert.Equal("ACLS-1001", (string?)added["apply"]!["certificationLicenseNumberFour"]);

        await host.WaitFor(() => certifications.Count == 3);
        var cpr = certifications[1];
        // Values captured before editing, to compare after backing out.
        var (number, hasDate) = (cpr.CertificationNumber, cpr.HasCertificationDate);
        await host.Select(host.Find<CollectionView>()!, cpr);
        await host.WaitForPage<ProfileCertificationsEditorPage>();
        await Type(host, "Certification/License Number", "CPR-NOT-SAVED");
        await host.GoTo("..");
        await host.WaitFor(() => host.CurrentPage == page, what: "backed out to the list");
        // Backing out without submitting must leave the listed certification as it was, so the
        // editor did not write to it.
        Assert.Equal((number, hasDate), (cpr.CertificationNumber, cpr.HasCertificationDate));
        Assert.Single(Changes(server, "ChangeEmployeeCertification"));

        await host.Select(host.Find<CollectionView>()!, certifications[1]);
        await host.WaitForPage<ProfileCertificationsEditorPage>();
        await Type(host, "Certification/License Number", "CPR-9000");
        await Tap(host, "Submit");
        await host.WaitFor(() => host.CurrentPage == page && Warning(page) == "2 Changes Pending Review", what: "two pending changes");
        // Editing the second listed certification targets the second slot, whose id is 4002.
        Assert.Equal(4002, (long)Changes(server, "ChangeEmployeeCertification")[1]["apply"]!["employeeCertificationTwoId"]!);

        // Approving the addition then refreshing fills all four slots; the next Add must then be
        // refused.
        Approve(server, added);
        await Tap(host, "Refresh");
        await host.WaitFor(() => certifications.Count == 4, what: "four certifications");
        var seen = host.Alerts.Count;
        await Add();
        Assert.Equal("Cannot create more than four certifications", (await AlertAfter(host, seen, "Update Error")).Message);
        // After the approval removed the addition, only the earlier edit remains, so the refused
        // Add sent nothing.
        Assert.Single(Changes(server, "ChangeEmployeeCertification"));
    }

    [Fact]
    public async Task EmergencyContactsListAddAndEditAndAThirdIsRefused()
    {
        var server = TestApp.Server;
        using var host = await TestApp.StartSignedIn();
        await host.GoTo("//ProfileEmergencyContactPage");
        var page = await host.WaitForPage<ProfileEmergencyContactPage>();
        var contacts = ((EmergencyContactsViewModel)page.BindingContext).EmergencyContacts;
        await host.WaitFor(() => contacts.SingleOrDefault()?.Name == "John Doe", what: "the contact");

        async Task Add()
        {
            await Tap(host, "Add");
            await host.WaitForPage<ProfileEmergencyContactEditorPage>();
            await Type(host, "First Name", "Ann");
            await Type(host, "Last Name", "Lee");
            await Type(host, "Phone Number", "5553334444");
            await Pick(host, "Relationship Type", r => ((EmergencyContact.RelationshipType)r).Name == "Sibling");
            await Tap(host, "Submit");
        }
        await Add();
        await host.WaitFor(() => host.CurrentPage == page && Warning(page) == "1 Changes Pending Review", what: "one pending change");
        // The host output log is used to check order: the line just before the "Update Processed"
        // alert must report the popup closing.
        var processed = host.Output.FindIndex(l => l.StartsWith("ALERT Update Processed"));
        Assert.StartsWith("POPUP closed", host.Output[processed - 1]);
        var added = Changes(server, "ChangeEmployeeEmergencyContact").Single();
        Assert.Equal("Ann", (string?)added["apply"]!["emergencyContactFirstNameTwo"]);
        // With one contact already stored, the new contact goes into the second slot's keys.
        Assert.Equal(3, (long)added["apply"]!["emergencyContactRelationshipIdTwo"]!);

        await host.WaitFor(() => contacts.Count == 1);
        await host.Select(host.Find<CollectionView>()!, contacts[0]);
        await host.WaitForPage<ProfileEmergencyContactEditorPage>();
        await Type(host, "Alternate Phone Number", "5559990000");
        await Tap(host, "Submit");
        await host.WaitFor(() => host.CurrentPage == page && Warning(page) == "2 Changes Pending Review", what: "two pending changes");
        // Editing the existing contact writes its alternate phone under the first slot's key.
        Assert.Equal("5559990000", (string?)Changes(server, "ChangeEmployeeEmergencyContact")[1]["apply"]!["emergencyContactPhoneNumber2One"]);

        Approve(server, added);
        await Tap(host, "Refresh");
        await host.WaitFor(() => contacts.Count == 2, what: "two contacts");
        var seen = host.Alerts.Count;
        await Add();
        Assert.Equal("Cannot create more than two emergency contacts", (await AlertAfter(host, seen, "Update Error")).Message);
        // Two contacts is the limit, so the third Add sends no change and the edit stays the only
        // one.
        Assert.Single(Changes(server, "ChangeEmployeeEmergencyContact"));

        await host.GoTo("..");
        await host.WaitFor(() => host.CurrentPage == page, what: "back on the list");
        // The refresh after ending the session must raise the load-error alert and leave Refresh
        // enabled again.
        TestApp.EndSession(server);
        await Tap(host, "Refresh");
        await AlertAfter(host, seen, "Emergency Contacts Load Error");
        await host.WaitFor(() => host.Find<ToolbarItem>(t => t.Text == "Refresh")!.IsEnabled, what: "refresh enabled again");
    }

    [Fact]
    public async Task DeleteOnAnExistingEntryAsksForItsRemoval()
    {
        var server = TestApp.Server;
        using var host = await TestApp.StartSignedIn();
        // Banking, certifications and emergency contacts go through the same delete flow, each
        // with its change type and the key that marks removal.
        foreach (var (route, itemType, key) in new[]
        {
            ("//ProfileBankingPage", "ChangeEmployeeBanking", "bankingChoices"),
            ("//ProfileCertificationsPage", "ChangeEmployeeCertification", "employeeCertificationOneId"),
            ("//ProfileEmergencyContactPage", "ChangeEmployeeEmergencyContact", "emergencyContactIdOne"),
        })
        {
            await host.GoTo(route);
            // route[2..] drops the leading "//", so "//ProfileBankingPage" becomes the page type
            // name "ProfileBankingPage".
            var page = await host.WaitFor(() => host.CurrentPage?.GetType().Name == route[2..] ? host.CurrentPage : null, what: route);
            var list = host.Find<CollectionView>()!;
            // Waits until the list has loaded at least one entry, then opens the first.
            var entry = await host.WaitFor(() => ((System.Collections.IList)list.ItemsSource).Cast<object>().FirstOrDefault(), what: "an entry");
            await host.Select(list, entry);
            await host.WaitFor(() => host.CurrentPage?.GetType().Name.EndsWith("EditorPage"), what: "the editor");
            var seen = host.Alerts.Count;
            // "Delete" is queued to confirm the dialog the Delete toolbar item raises.
            host.AlertAnswers.Enqueue("Delete");
            await Tap(host, "Delete");
            // Each page shows one pending change even after earlier pages added theirs, so the
            // count is kept per change type.
            await host.WaitFor(() => host.CurrentPage == page && Warning(page) == "1 Changes Pending Review", what: "the removal pending");
            Assert.Contains(host.Alerts.Skip(seen), a => a.Title.StartsWith("Delete "));
            var apply = Changes(server, itemType).Single()["apply"]!;
            // Removal is sent as an empty bankingChoices for banking and as "0" in the first
            // slot's id key for certifications and contacts.
            Assert.Equal(key == "bankingChoices" ? "" : "0", apply[key]!.ToString());
        }
    }
}
