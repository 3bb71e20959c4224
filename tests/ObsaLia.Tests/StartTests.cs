/*
 * Starts a phone with empty storage after resetting the server and expects the sign-in page in
 * Welcome mode with no host errors.
 */
using ObsaLia.ViewModels;
using ObsaLia.Views;

namespace ObsaLia.Tests;

public class StartTests
{
    [Fact]
    public async Task WithoutStoredSessionTheSignInPageWelcomes()
    {
        _ = TestApp.Server;
        using var host = await TestApp.Start();
        var page = await host.WaitForPage<LoginPage>();
        await host.WaitFor(() => ((LoginViewModel)page.BindingContext).Mode == LoginViewModel.ViewMode.Welcome, what: "Welcome mode");
        Assert.Empty(host.Errors);
    }
}
