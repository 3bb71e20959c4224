using System.Globalization;
using MobileApi;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ObsaLia.Host;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObsaLia.Tests;

/// <summary>
/// The server stand-in, started once on a free loopback port that the app's Api.Endpoint reads
/// from MOBILE_API_HOST/MOBILE_API_PORT, and the phone host that starts the app against it.
/// </summary>
public static class TestApp
{
    private static readonly Lazy<ServerState> server = new(() =>
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Environment.SetEnvironmentVariable("MOBILE_API_HOST", "http://127.0.0.1");
        Environment.SetEnvironmentVariable("MOBILE_API_PORT", port.ToString());
        var app = MobileApi.Program.Create(new[] { "--urls", $"http://127.0.0.1:{port}" });
        app.StartAsync().GetAwaiter().GetResult();
        return app.Services.GetRequiredService<ServerState>();
    });

    /// <summary>The server's state, back at its seed.</summary>
    public static ServerState Server
    {
        get
        {
            server.Value.Reset();
            return server.Value;
        }
    }

    /// <summary>
    /// Starts the app on a phone that kept a user's saved credentials, so the sign-in page signs in
    /// again on arrival and goes on to Home (job: silent sign-in).
    /// </summary>
    public static async Task<PhoneHost> StartSignedIn(string company = "Acme Health", string username = "jdoe", string pin = "1234", Action<PhoneHost>? before = null)
    {
        var host = await Start(h =>
        {
            h.Device.SecureValues[Services.AuthenticationService.credentialsSecureStorageKey] =
                System.Text.Json.JsonSerializer.Serialize(new { companyName = company, username, password = pin });
            before?.Invoke(h);
        });
        await host.WaitForPage<Views.HomePage>();
        return host;
    }

    /// <summary>The server forgets every session and the employee's PIN changes, so the app's saved sign-in fails.</summary>
    public static void EndSession(ServerState server)
    {
        server.Sessions.Clear();
        server.Employee(501)!["pin"] = "0000";
    }

    /// <summary>Until disposed, the phone's culture writes dates with this separator.</summary>
    public static IDisposable DateSeparator(string separator)
    {
        var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        culture.DateTimeFormat.DateSeparator = separator;
        var scope = new CultureScope(CultureInfo.DefaultThreadCurrentCulture);
        CultureInfo.DefaultThreadCurrentCulture = culture;
        return scope;
    }

    sealed record CultureScope(CultureInfo? Previous) : IDisposable
    {
        public void Dispose() => CultureInfo.DefaultThreadCurrentCulture = Previous;
    }

    /// <summary>Starts the app on a new phone (empty storage) against the server.</summary>
    public static Task<PhoneHost> Start(Action<PhoneHost>? before = null)
    {
        _ = server.Value;
        return PhoneHost.StartAsync(before, print: _ => { });
    }
}
