/*
 * Drives a multi-step sign-in screen by switching the view model's Mode between welcome, company,
 * username/password, one-time-code and loading views; the button handlers check input, call
 * AuthenticationService, and on success hand off to EnterApplication. EnterApplication checks the
 * session and any blocking alerts before it navigates through Shell. Each time the page is
 * navigated to, it first tries reauthentication, and otherwise chooses the starting view from the
 * company name saved in secure storage. The constructor also places a set of layered clock images
 * and starts animating their hands on the main thread.
 */
using CommunityToolkit.Maui.Views;
using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.ViewModels;
using ObsaLia.Utility;
using System.Runtime.CompilerServices;

namespace ObsaLia.Views;

public partial class LoginPage : ContentPage
{
    private readonly AlertService alertService;
    private readonly AuthenticationService authenticationService;

    /// <summary>
    /// Secure-storage key for the last company used in a successful username/password login. It is
    /// read on NavigatedTo to skip the welcome view, and removed after a successful one-time-code
    /// login.
    /// </summary>
    readonly string companyNameKey = "companyName";
    readonly string mobileAppNotificationsKey = "mobileAppNotifications";
    readonly string _appVersion, _appBuild;

    public LoginPage(AlertService alertService, AuthenticationService authenticationService)
    {
        this.alertService = alertService;
        this.authenticationService = authenticationService;
        // Must run before the lines below, because they use BindingContext and, later,
        // ClockLayout. The casts assume the XAML supplies a LoginViewModel as BindingContext.
        InitializeComponent();

        MainThread.BeginInvokeOnMainThread(DrawAndAnimateClocks);

        // Reauthentication and the choice of starting view happen on every navigation to this
        // page, not just once at construction.
        NavigatedTo += LoginPage_NavigatedTo;
        ((LoginViewModel)BindingContext).ModeChanged += ViewModel_ModeChanged;
        this.AppVersion = VersionTracking.CurrentVersion;
        this.AppBuild = VersionTracking.CurrentBuild;
    }

    /// <summary>
    /// Builds four clock specs and adds each one's frame, then its hour, minute and second images,
    /// to ClockLayout in that order. zIndex and the centering offset are passed by reference into
    /// DrawClockImage for every image.
    /// </summary>
    void DrawAndAnimateClocks()
    {
        int zIndex = 0;
        ClockAnimation hourAnimation, minuteAnimation, secondAnimation;

        var platform = DeviceInfo.Current.Platform;
        var idiom = DeviceInfo.Current.Idiom;

        // Phone sizes use 10 and 5, tablets use 16 and 8. For example, the first clock is 20*10 =
        // 200 wide on a phone and 320 on a tablet.
        var dimMult = 10;
        var offsetMult = 5;
        if (idiom == DeviceIdiom.Tablet)
        {
            dimMult = 16;
            offsetMult = 8;
        }

        ClockSpec[] clockSpecs = new[]
        {
            new ClockSpec(
                xOffset: 14*dimMult,
                yOffset: 5*offsetMult,
                width: 20*dimMult,
                framePath: "custom_clock_04_frame.png",
                hourPath: "custom_clock_04_hour.png",
                minutePath: "custom_clock_04_minute.png",
                secondPath: null,
                setTime: true),

            new ClockSpec(
                xOffset: 16*dimMult,
                yOffset: 3*offsetMult,
                width: 6*dimMult,
                framePath: "custom_clock_03_frame.png",
                hourPath: null,
                minutePath: "custom_clock_03_minute.png",
                secondPath: "custom_clock_03_second.png",
                setTime: false),

            new ClockSpec(
                xOffset: 0,
                yOffset: 5*offsetMult,
                width: 12*dimMult,
                framePath: "custom_clock_02_frame.png",
                hourPath: "custom_clock_02_hour.png",
                minutePath: "custom_clock_02_minute.png",
                secondPath: "custom_clock_02_second.png",
                setTime: true),

            new ClockSpec(
                xOffset: 8*dimMult,
                yOffset: 4*offsetMult,
                width: 16*dimMult,
                framePath: "custom_clock_01_frame.png",
                hourPath: "custom_clock_01_hour.png",
                minutePath: "custom_clock_01_minute.png",
                secondPath: "custom_clock_01_second.png",
                setTime: true),
        };

        // Width of the whole group, from the leftmost XOffset to the furthest right edge. On a
        // phone the right edges are 340, 220, 120 and 240 and the minimum offset is 0, so the
        // width is 340; on a tablet it is 544.
        var clockWidth = clockSpecs
            .Select(cs => cs.XOffset + cs.Width)
            .Max() - clockSpecs
            .Select(cs => cs.XOffset)
            .Min();

        // One animation setting per hand kind, shared by every clock that has that hand.
        hourAnimation = new(0.5, 60 * 1000, 250);
        minuteAnimation = new(6, 60 * 1000, 250);
        secondAnimation = new(6, 980, 250);

        var now = DateTime.Now;
        // The hour hand turns 30° per hour plus 0.5° per minute, and % binds before * here. At
        // 14:30 this gives (2*60+30)*0.5 = 75°, and the minute angle is 30*6 = 180°. Second hands
        // are never set to the clock time.
        double hourAngle = (now.Hour % 12 * 60 + now.Minute) * 0.5;
        double minuteAngle = now.Minute * 6;

        var displayInfo = DeviceDisplay.Current.MainDisplayInfo;
        // Left margin that centers the group on screen, in device-independent units. For example,
        // 1080 px at density 2.625 gives 411 after truncation; minus 340 that is 71, halved with
        // integer division to 35.
        int centerXOffset = ((int)(displayInfo.Width / displayInfo.Density) - clockWidth) / 2;

        foreach (var spec in clockSpecs)
        {
            var frameImage = DrawClockImage(spec.FramePath, spec, ref zIndex, ref centerXOffset);
            ClockLayout.Add(frameImage);

            if (spec.HourPath is not null)
            {
                var hourImage = DrawClockImage(spec.HourPath, spec, ref zIndex, ref centerXOffset);
                // Only specs with SetTime show the current time. The small second clock, whose
                // SetTime is false, keeps the starting rotation of its minute hand.
                if (spec.SetTime) hourImage.Rotation = hourAngle;
                // Dispatching queues the animation start instead of running it inside this loop.
                // Each lambda captures this block's own image variable, so every hand animates its
                // own image.
                Dispatcher.Dispatch(() => AnimateClockHands(hourImage, hourAnimation));
                ClockLayout.Add(hourImage);
            }
            if (spec.MinutePath is not null)
            {
                var minuteImage = DrawClockImage(spec.MinutePath, spec, ref zIndex, ref centerXOffset);
                if (spec.SetTime) minuteImage.Rotation = minuteAngle;
                Dispatcher.Dispatch(() => AnimateClockHands(minuteImage, minuteAnimation));
                ClockLayout.Add(minuteImage);
            }
            if (spec.SecondPath is not null)
            {
                var secondImage = DrawClockImage(spec.SecondPath, spec, ref zIndex, ref centerXOffset);
                Dispatcher.Dispatch(() => AnimateClockHands(secondImage, secondAnimation));
                ClockLayout.Add(secondImage);
            }
        }
    }

    /// <summary>
    /// Stops with an alert if either the session token or the session response is missing. Then it
    /// fetches alerts: if any has BlockUsage, each of those is shown in turn and navigation is
    /// skipped. Otherwise it navigates to the route from Common.GetNextRoute.
    /// </summary>
    async Task EnterApplication()
    {
        if (authenticationService.sessionToken is null)
        {
            await DisplayAlert("Session Error", "Session token not found", "OK");
            return;
        }
        if (authenticationService.sessionResponse is null)
        {
            await DisplayAlert("Session Error", "Session not found", "OK");
            return;
        }

        var alerts = await alertService.GetAlerts();
        var blockingAlerts = alerts.Where(a => a.BlockUsage);

        if (blockingAlerts.Any())
        {
            foreach (var alert in blockingAlerts)
            {
                await DisplayAlert(alert.Subject, alert.Body, "OK");
            }
            return;
        }

        var (uri, parameters) = Common.GetNextRoute(true);
        Console.WriteLine($"HTMAUI Navigating to {uri} with {parameters.Count} parameters");

        // If no Shell exists yet, the same navigation is queued on the application's dispatcher,
        // where it reads Shell.Current again when it runs.
        if (Shell.Current is not null) await Shell.Current.GoToAsync(uri, parameters);
        else if (Application.Current is not null)
        {
            Application.Current.Dispatcher.Dispatch(async () => await Shell.Current.GoToAsync(uri, parameters));
        }
    }

    /// <summary>
    /// Returns a new popup on each call that the user cannot dismiss by tapping outside it, so the
    /// caller must Close it on every path.
    /// </summary>
    static Popup GetLoadingPopup() => new()
    {
        CanBeDismissedByTappingOutsideOfPopup = false,
        Content = new VerticalStackLayout
        {
            Padding = 5,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Children =
            {
                new ActivityIndicator() { IsRunning = true, HorizontalOptions = LayoutOptions.Center },
                new Label() { Text = "Loading...", HorizontalOptions = LayoutOptions.Center },
            }
        }
    };

    async void LoginPage_NavigatedTo(object? sender, NavigatedToEventArgs e)
    {
        LoginViewModel vm = (LoginViewModel)BindingContext;
        // The loading view stays until reauthentication resolves.
        vm.Mode = LoginViewModel.ViewMode.Loading;

        if (await authenticationService.AttemptToReauthenticate() && authenticationService.sessionToken is not null)
        {
            await EnterApplication();
        }
        else
        {
            // When reauthentication fails, both stored authentication entries are removed so they
            // are not tried again on the next visit. The saved company name is kept.
            SecureStorage.Default.Remove(AuthenticationService.secureStorageKey);
            SecureStorage.Default.Remove(AuthenticationService.credentialsSecureStorageKey);
            var companyName = await SecureStorage.Default.GetAsync(companyNameKey);
            if (string.IsNullOrEmpty(companyName))
            {
                vm.Mode = LoginViewModel.ViewMode.Welcome;
            }
            else
            {
                vm.CompanyName = companyName;
                vm.Mode = LoginViewModel.ViewMode.CredentialsUsernamePassword;
            }
        }
    }

    async void LoginButton_Clicked(object sender, EventArgs e)
    {
        LoginViewModel vm = (LoginViewModel)BindingContext;
        // The password is trimmed as well, so leading or trailing spaces are never sent. An input
        // that is null or only whitespace counts as blank.
        var companyName = vm.CompanyName?.Trim() ?? "";
        var providedUsername = vm.Username?.Trim() ?? "";
        var providedPassword = vm.Password?.Trim() ?? "";

        if (string.IsNullOrEmpty(companyName) || string.IsNullOrEmpty(providedUsername) || string.IsNullOrEmpty(providedPassword))
        {
            await DisplayAlert("Enter Username/Password", "Either your username or password are blank", "OK");
            return;
        }

        // Only full or constrained internet access allows the attempt; any other state stops with
        // an alert.
        if (Connectivity.Current.NetworkAccess is not NetworkAccess.Internet and not NetworkAccess.ConstrainedInternet)
        {
            await DisplayAlert("Network Inaccessible", "Unable to connect to the internet.", "OK");
            return;
        }

        // The button stays disabled while Authenticate runs, which prevents overlapping attempts.
        // It is enabled again after the try/catch.
        loginButton.IsEnabled = false;

        var loginProcessingPopup = GetLoadingPopup();
        this.ShowPopup(loginProcessingPopup);

        try
        {
            var loginSuccessful = await authenticationService.Authenticate(companyName, providedUsername, providedPassword);
            loginProcessingPopup.Close();

            if (loginSuccessful && authenticationService.sessionToken is not null)
            {
                // The company name is saved only after a successful login, and before entering the
                // application.
                await SecureStorage.Default.SetAsync(companyNameKey, companyName);
                await EnterApplication();
                // Runs after EnterApplication returns, including when it stopped on a blocking
                // alert or a missing session.
                vm.ClearCredentials();
            }
            else
            {
                await DisplayAlert("Failed to Log In", "The credentials you provided do not match.", "OK");
            }
        }
        catch (Exception ex)
        {
            loginProcessingPopup.Close();
            await DisplayAlert("Login Error Occurred", ex.Message, "OK");
        }
        loginButton.IsEnabled = true;
    }

    async void SubmitCompanyButton_Clicked(object sender, EventArgs e)
    {
        LoginViewModel vm = (LoginViewModel)BindingContext;
        // Only moves to the username/password view; the company name is not saved until a login
        // succeeds.
        var companyName = vm.CompanyName?.Trim() ?? "";

        if (string.IsNullOrEmpty(companyName))
        {
            await DisplayAlert("Missing Company Name/ID", "Please provide a company name or ID", "OK");
        }
        else
        {
            vm.Mode = LoginViewModel.ViewMode.CredentialsUsernamePassword;
        }
    }

    void ChangeCompanyButton_Clicked(object sender, EventArgs e)
    {
        LoginViewModel vm = (LoginViewModel)BindingContext;
        vm.Mode = LoginViewModel.ViewMode.CredentialsCompany;
    }

    void OneTimeCodeButton_Clicked(object sender, EventArgs e)
    {
        LoginViewModel vm = (LoginViewModel)BindingContext;
        // Clears the earlier one-time-code input before the details view opens.
        vm.ClearPhoneLogin();
        vm.Mode = LoginViewModel.ViewMode.OneTimeCodeEmployeeDetails;
    }

    void CredentialsButton_Clicked(object sender, EventArgs e)
    {
        LoginViewModel vm = (LoginViewModel)BindingContext;
        vm.ClearCredentials();
        vm.Mode = LoginViewModel.ViewMode.CredentialsCompany;
    }

    void BackButton_Clicked(object sender, EventArgs e)
    {
        LoginViewModel vm = (LoginViewModel)BindingContext;
        vm.Mode = LoginViewModel.ViewMode.Welcome;
    }

    /// <summary>
    /// Shared by the single-option path and the facility list. It stores the chosen option, which
    /// SubmitOtcTokenButton_Clicked later requires.
    /// </summary>
    void GoToOtcTokenScreen(OneTimeLoginEmployeeOption option)
    {
        LoginViewModel vm = (LoginViewModel)BindingContext;
        vm.ClearOtcTokenScreen();
        vm.CurrentOption = option;
        vm.Mode = LoginViewModel.ViewMode.OneTimeCodeToken;
    }

    async void SubmitOtcEmployeeDetailsButton_Clicked(object sender, EventArgs e)
    {
        LoginViewModel viewModel = (LoginViewModel)BindingContext;

        try
        {
            viewModel.Mode = LoginViewModel.ViewMode.Loading;
            // A missing date of birth is sent as 2000-01-01, and missing SSN digits as an empty
            // string.
            var options = await authenticationService.RequestOneTimeCodeOptions(viewModel.DateOfBirth ?? new(2000, 1, 1), viewModel.LastDigitsOfSsn ?? "");

            // Two or more matches open the facility list. Exactly one sends the code at once. With
            // zero matches, Single throws, and the catch returns the user to the details view with
            // the message.
            if (options.Count > 1)
            {
                viewModel.Options.ReplaceRange(options);
                viewModel.Mode = LoginViewModel.ViewMode.OneTimeCodeFacilities;
            }
            else
            {
                var option = options.Single();
                // A null CompanyId is sent as 0 and a null UserId as an empty string.
                await authenticationService.SendOneTimeCode(option.CompanyId.GetValueOrDefault(), option.UserId ?? "");
                GoToOtcTokenScreen(option);
            }
        }
        catch (Exception ex)
        {
            viewModel.Mode = LoginViewModel.ViewMode.OneTimeCodeEmployeeDetails;
            await DisplayAlert("Details Submission Error", ex.Message, "OK");
        }
    }

    async void SubmitOtcTokenButton_Clicked(object sender, EventArgs e)
    {
        LoginViewModel viewModel = (LoginViewModel)BindingContext;

        // CurrentOption is only set through GoToOtcTokenScreen; both of its IDs must be present
        // because they are unwrapped below.
        if (viewModel.CurrentOption == null || viewModel.CurrentOption.CompanyId == null || viewModel.CurrentOption.UserId == null)
        {
            await DisplayAlert("Token Submission Error", "No employee selected to login as", "OK");
            return;
        }

        try
        {
            viewModel.Mode = LoginViewModel.ViewMode.Loading;
            var success = await authenticationService.SubmitOneTimeCode(
                viewModel.CurrentOption.CompanyId.Value,
                viewModel.CurrentOption.UserId,
                viewModel.OneTimeCode ?? ""
            );

            // A false result returns to the details screen with a message, as an exception does.
            if (success)
            {
                // Removing the saved company means a later visit that fails reauthentication
                // starts at the welcome view instead of the username/password view.
                SecureStorage.Default.Remove(companyNameKey);
                await EnterApplication();
            }
            else
            {
                viewModel.Mode = LoginViewModel.ViewMode.OneTimeCodeEmployeeDetails;
                await DisplayAlert("Token Submission Error", "The one-time code was not accepted", "OK");
            }
        }
        catch (Exception ex)
        {
            viewModel.Mode = LoginViewModel.ViewMode.OneTimeCodeEmployeeDetails;
            await DisplayAlert("Token Submission Error", ex.Message, "OK");
        }
    }

    async void CollectionView_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Clearing SelectedItem at the end of this handler raises the event again with an empty
        // selection, and that call returns here.
        if (!e.CurrentSelection.Any()) return;
        // Assumes the list allows a single selection only.
        OneTimeLoginEmployeeOption option = (OneTimeLoginEmployeeOption)e.CurrentSelection.Single();

        try
        {
            await authenticationService.SendOneTimeCode(option.CompanyId.GetValueOrDefault(), option.UserId ?? "");
            GoToOtcTokenScreen(option);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Sending Code Error", ex.Message, "OK");
        }

        if (sender is CollectionView view)
        {
            // Selection is cleared whether sending succeeded or failed, so the same facility can
            // be tapped again.
            view.SelectedItem = default;
        }
    }

    void ViewModel_ModeChanged(Object? sender, LoginViewModel.ModeChangedEvent e)
    {
        // The login button is usable only in the username/password view; every other mode disables
        // it.
        loginButton.IsEnabled = e.viewMode == LoginViewModel.ViewMode.CredentialsUsernamePassword;
    }

    protected override bool OnBackButtonPressed()
    {
        LoginViewModel vm = (LoginViewModel)BindingContext;
        // Each credentials or one-time-code view steps back one screen. Welcome, Loading and any
        // other mode map to null and stay where they are.
        var newMode = vm.Mode switch
        {
            LoginViewModel.ViewMode.CredentialsCompany => LoginViewModel.ViewMode.Welcome,
            LoginViewModel.ViewMode.CredentialsUsernamePassword => LoginViewModel.ViewMode.CredentialsCompany,
            LoginViewModel.ViewMode.OneTimeCodeEmployeeDetails => LoginViewModel.ViewMode.Welcome,
            LoginViewModel.ViewMode.OneTimeCodeFacilities => LoginViewModel.ViewMode.OneTimeCodeEmployeeDetails,
            LoginViewModel.ViewMode.OneTimeCodeToken => LoginViewModel.ViewMode.OneTimeCodeEmployeeDetails,
            _ => (LoginViewModel.ViewMode?)null,
        };

        if (newMode != null) vm.Mode = (LoginViewModel.ViewMode)newMode;

        // Returning true in every case consumes the back press, so the hardware back button never
        // leaves this page.
        return true;
    }
}
