/*
 * Drives the sign-in page through its credential and one-time-code flows, silent sign-in on later
 * starts, sign-out and session expiry, checking the server's session table after each step.
 * Helpers find controls by what is actually shown, since hidden controls of other modes stay in
 * the page's tree. Each test resets the server by reading TestApp.Server and starts a phone with
 * empty storage unless it copies stored values in first.
 */
using System.Net.Http.Json;
using MobileApi;
using ObsaLia.Host;
using ObsaLia.Services;
using ObsaLia.ViewModels;
using ObsaLia.Views;

namespace ObsaLia.Tests;

// Sign-in, session and sign-out, from the start against the server stand-in.
public class SignInTests
{
    static async Task<LoginPage> Welcome(PhoneHost host)
    {
        var page = await host.WaitForPage<LoginPage>();
        // Waits for Welcome mode, not just the page, before any button is tapped.
        await host.WaitFor(() => ((LoginViewModel)page.BindingContext).Mode == LoginViewModel.ViewMode.Welcome, what: "Welcome");
        return page;
    }

    /// <summary>The entry on the screen now (the page shows one mode at a time).</summary>
    static Entry VisibleEntry(PhoneHost host, int index = 0)
        => host.WaitFor(() => PhoneHost.Descendants(host.CurrentPage).OfType<Entry>().Where(Shown).ElementAtOrDefault(index), what: "entry").Result;

    /// <summary>
    /// An element counts as shown only if it and every visual ancestor up to the first non-visual
    /// parent are visible; a visible entry inside a hidden layout is not shown.
    /// </summary>
    static bool Shown(VisualElement e) => e.IsVisible && (e.Parent is not VisualElement parent || Shown(parent));

    static async Task TapButton(PhoneHost host, string text)
        => await host.Tap(await host.WaitFor(() => host.Find<Button>(b => b.Text == text && Shown(b)), what: text));

    /// <summary>
    /// Company name, then Next, then username and PIN as the first and second shown entries of the
    /// next mode, then Login.
    /// </summary>
    static async Task EnterCredentials(PhoneHost host, string username, string pin)
    {
        await Welcome(host);
        await TapButton(host, "Login with Credentials");
        await host.Enter(VisibleEntry(host), "Acme Health");
        await TapButton(host, "Next");
        await host.Enter(VisibleEntry(host, 0), username);
        await host.Enter(VisibleEntry(host, 1), pin);
        await TapButton(host, "Login");
    }

    [Fact]
    public async Task CredentialsSignInEntersHome()
    {
        var server = TestApp.Server;
        using var host = await TestApp.Start();
        await EnterCredentials(host, "jdoe", "1234");
        await host.WaitForPage<HomePage>();
        // Sessions maps each token to an employee id; exactly one session, for employee 501, means
        // one sign-in happened.
        Assert.Equal(501, server.Sessions.Values.Single());
        Assert.Equal("Acme Health", host.Device.SecureValues["companyName"]);
    }

    /// <summary>Date of birth and SSN ending → the Home Care East facility → the code the server sent.</summary>
    static async Task<string> RequestCode(PhoneHost host, ServerState server)
    {
        // Old codes are cleared first so the wait below can only see the code this request sends.
        server.SentCodes.Clear();
        await host.Run(() => host.Find<DatePicker>()!.Date = new DateTime(1990, 4, 12));
        await host.Enter(VisibleEntry(host), "6789");
        await TapButton(host, "Submit");
        // The date of birth and SSN ending match two facilities, and the test picks one by name.
        var facilities = await host.WaitFor(() => host.Find<CollectionView>(c => Shown(c) && c.ItemsSource is System.Collections.ICollection { Count: 2 }), what: "two facilities");
        var homeCare = ((IEnumerable<Models.OneTimeLoginEmployeeOption>)facilities.ItemsSource).Single(o => o.FacilityName == "Home Care East");
        await host.Select(facilities, homeCare);
        return await host.WaitFor(() => server.SentCodes.GetValueOrDefault("1002/jdoe2"), what: "the code");
    }

    [Fact]
    public async Task OneTimeCodeSignInPicksAFacilityAndEntersHome()
    {
        var server = TestApp.Server;
        using var host = await TestApp.Start();
        await Welcome(host);
        await TapButton(host, "Login with One-Time Code");

        var code = await RequestCode(host, server);
        // Picks a wrong code that can't equal the real one: 111111 if the real code is 000000,
        // else 000000.
        await host.Enter(VisibleEntry(host), code == "000000" ? "111111" : "000000");
        await TapButton(host, "Login");
        await host.WaitFor(() => host.Alerts.FirstOrDefault(a => a.Title == "Token Submission Error"), what: "a wrong code refused");
        Assert.Empty(server.Sessions);

        // A fresh code is requested for the second try.
        code = await RequestCode(host, server);
        await host.Enter(VisibleEntry(host), code);
        await TapButton(host, "Login");
        await host.WaitForPage<HomePage>();
        // The one-time-code sign-in belongs to employee 601, not the credentials employee 501.
        Assert.Equal(601, server.Sessions.Values.Single());
    }

    [Fact]
    public async Task NextStartExtendsTheStoredSessionElseSignsInWithSavedCredentials()
    {
        var server = TestApp.Server;
        Dictionary<string, string> stored;
        using (var first = await TestApp.StartSignedIn())
        {
            // Copies the first phone's stored values after its silent sign-in, including whatever
            // session it saved.
            stored = new(first.Device.SecureValues);
        }
        using (var second = await TestApp.Start(h => { foreach (var kv in stored) h.Device.SecureValues[kv.Key] = kv.Value; }))
        {
            await second.WaitForPage<HomePage>();
            // The server still holds one session, so the second start added no new one.
            Assert.Single(server.Sessions);
        }
        // With the stored session gone from the server, the third start must sign in again with
        // the saved credentials, making exactly one new session.
        server.Sessions.Clear();
        using (var third = await TestApp.Start(h => { foreach (var kv in stored) h.Device.SecureValues[kv.Key] = kv.Value; }))
        {
            await third.WaitForPage<HomePage>();
            Assert.Single(server.Sessions);
        }
    }

    [Fact]
    public async Task BlockingAlertKeepsTheUserOnSignIn()
    {
        var server = TestApp.Server;
        // An alert marked blockUsage must stop the app from leaving sign-in.
        server.List("alerts").Add(System.Text.Json.Nodes.JsonNode.Parse("""{"id":2,"subject":"Upgrade required","body":"Install the new version.","blockUsage":true,"guid":"0b9e5a1c-3d2f-4e6a-8b7c-1d2e3f4a5b6c"}"""));
        using var host = await TestApp.Start();
        await EnterCredentials(host, "jdoe", "1234");
        await host.WaitFor(() => host.Alerts.FirstOrDefault(a => a.Title == "Upgrade required" && a.Message == "Install the new version."), what: "the blocking alert");
        // Idling gives any navigation time to happen, so the check shows the page really stayed on
        // sign-in.
        await host.Idle(TimeSpan.FromMilliseconds(500));
        Assert.IsType<LoginPage>(host.CurrentPage);
    }

    [Fact]
    public async Task SignOutEndsTheSession()
    {
        var server = TestApp.Server;
        using var host = await TestApp.StartSignedIn();
        // Keeps the token to show afterwards that the server no longer accepts it.
        var token = server.Sessions.Keys.Single();
        await host.Tap(await host.Run(() => host.Shell!.FindByName<MenuItem>("LogOutMenuItem")));
        await Welcome(host);
        // Sign-out must remove the stored session from the phone and from the server.
        Assert.False(host.Device.SecureValues.ContainsKey(AuthenticationService.secureStorageKey));
        Assert.Empty(server.Sessions);

        var reply = await new HttpClient().PostAsJsonAsync(Api.Endpoint.getMobileAppAlerts, new { companyId = 1001, sessionToken = token });
        Assert.Contains("\"authenticated\":false", await reply.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ExpiredSessionSignsInAgainOnceAndTheCallGoesThrough()
    {
        var server = TestApp.Server;
        using var host = await TestApp.StartSignedIn();
        await host.Idle(TimeSpan.FromMilliseconds(500));
        // Clearing sessions on the server expires the app's token without the app knowing.
        server.Sessions.Clear();
        // GetAlerts must sign in again with the saved credentials and retry, returning the Welcome
        // alert.
        var alerts = await host.Run(() => host.Services.GetRequiredService<AlertService>().GetAlerts());
        Assert.Equal("Welcome", alerts.Single().Subject);
        // Exactly one new session shows it signed in once, not repeatedly.
        Assert.Single(server.Sessions);
    }

    [Fact]
    public async Task BlankOrWrongCredentialsAreRefused()
    {
        var server = TestApp.Server;
        using var host = await TestApp.Start();
        // A PIN of one space counts as blank.
        await EnterCredentials(host, "jdoe", " ");
        await host.WaitFor(() => host.Alerts.FirstOrDefault(a => a.Title == "Enter Username/Password"), what: "blank refused");
        Assert.Empty(server.Sessions);

        // Still on the same form, the second shown entry is the PIN field.
        await host.Enter(VisibleEntry(host, 1), "9999");
        await TapButton(host, "Login");
        await host.WaitFor(() => host.Alerts.FirstOrDefault(a => a.Title == "Failed to Log In"), what: "wrong password refused");
        Assert.Empty(server.Sessions);
    }
}
