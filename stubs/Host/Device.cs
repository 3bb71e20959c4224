// Stand-in for the phone: the device services MAUI Essentials asks Android for (storage, preferences, device and
// app info, network, files, location, camera roll, clipboard, e-mail/SMS/dialer/browser/maps/share, display).
// They are set into Essentials' defaults through its internal static seams; what the app asks of the outside
// world is recorded in PhoneDevice.Requests and printed.
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Media;

namespace ObsaLia.Host;

/// <summary>Something the app asked the phone to do outside the app (compose an e-mail, dial, open a map...).</summary>
public record DeviceRequest(string Kind, string Text, object? Data = null);

/// <summary>The phone's device services; one per host, installed into Essentials by <see cref="Install"/>.</summary>
public sealed class PhoneDevice :
    ISecureStorage, IPreferences, IDeviceInfo, IAppInfo, IConnectivity, IFileSystem, IGeolocation, IMediaPicker,
    IClipboard, IEmail, ISms, IPhoneDialer, IBrowser, IMap, IShare, IDeviceDisplay
{
    readonly Action<string> print;

    public PhoneDevice(Action<string> print)
    {
        this.print = print;
        Folder = Directory.CreateTempSubdirectory("obsalia-phone-").FullName;
        Directory.CreateDirectory(CacheDirectory);
        Directory.CreateDirectory(AppDataDirectory);
    }

    /// <summary>The phone's own folder (cache and app data are below it).</summary>
    public string Folder { get; }
    /// <summary>Secure storage contents; a test may pre-seed or clear it before or after the start.</summary>
    public ConcurrentDictionary<string, string> SecureValues { get; } = new();
    /// <summary>Preferences, keyed "sharedName/key" ("/key" for the default file).</summary>
    public ConcurrentDictionary<string, object?> PreferenceValues { get; } = new();
    /// <summary>Requests that leave the app, in order.</summary>
    public List<DeviceRequest> Requests { get; } = new();
    public NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    /// <summary>Where the phone is; null means no fix (GetLocationAsync returns null).</summary>
    public Location? Location { get; set; } = new(40.7128, -74.0060) { Accuracy = 10 };
    public string? ClipboardText { get; private set; }
    public string AppVersion { get; set; } = "1.0.0";
    public string AppBuild { get; set; } = "1";

    void Record(string kind, string text, object? data = null)
    {
        lock (Requests)
            Requests.Add(new DeviceRequest(kind, text, data));
        print($"DEVICE {kind}: {text}");
    }

    /// <summary>Sets this device into Essentials' static defaults (internal SetDefault/SetCurrent seams).</summary>
    public void Install()
    {
        Seam(typeof(SecureStorage), "SetDefault", this);
        Seam(typeof(Preferences), "SetDefault", this);
        Seam(typeof(DeviceInfo), "SetCurrent", this);
        Seam(typeof(AppInfo), "SetCurrent", this);
        Seam(typeof(Connectivity), "SetCurrent", this);
        Seam(typeof(FileSystem), "SetCurrent", this);
        Seam(typeof(Geolocation), "SetDefault", this);
        Seam(typeof(MediaPicker), "SetDefault", this);
        Seam(typeof(Clipboard), "SetDefault", this);
        Seam(typeof(Email), "SetDefault", this);
        Seam(typeof(Sms), "SetDefault", this);
        Seam(typeof(PhoneDialer), "SetDefault", this);
        Seam(typeof(Browser), "SetDefault", this);
        Seam(typeof(Map), "SetDefault", this);
        Seam(typeof(Share), "SetDefault", this);
        Seam(typeof(DeviceDisplay), "SetCurrent", this);
        // VersionTracking's own implementation, reading these preferences and this app info.
        var tracking = typeof(VersionTracking).Assembly.GetType("Microsoft.Maui.ApplicationModel.VersionTrackingImplementation", true)!;
        Seam(typeof(VersionTracking), "SetDefault", Activator.CreateInstance(tracking, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { this, this }, null));
    }

    static void Seam(Type type, string name, object? value) =>
        (type.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            ?? throw new MissingMethodException(type.FullName, name)).Invoke(null, new[] { value });

    // SecureStorage
    public Task<string?> GetAsync(string key) => Task.FromResult(SecureValues.TryGetValue(key, out var v) ? v : null);
    public Task SetAsync(string key, string value) { SecureValues[key] = value; return Task.CompletedTask; }
    public bool Remove(string key) => SecureValues.TryRemove(key, out _);
    public void RemoveAll() => SecureValues.Clear();

    // Preferences
    static string PrefKey(string key, string? shared) => $"{shared}/{key}";
    public bool ContainsKey(string key, string? sharedName = null) => PreferenceValues.ContainsKey(PrefKey(key, sharedName));
    public void Remove(string key, string? sharedName = null) => PreferenceValues.TryRemove(PrefKey(key, sharedName), out _);
    public void Clear(string? sharedName = null)
    {
        foreach (var k in PreferenceValues.Keys.Where(k => k.StartsWith($"{sharedName}/")))
            PreferenceValues.TryRemove(k, out _);
    }
    public void Set<T>(string key, T value, string? sharedName = null)
    {
        if (value is null) Remove(key, sharedName);
        else PreferenceValues[PrefKey(key, sharedName)] = value;
    }
    public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
        PreferenceValues.TryGetValue(PrefKey(key, sharedName), out var v) && v is not null
            ? v is T t ? t : (T)Convert.ChangeType(v, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T))
            : defaultValue;

    // DeviceInfo: an Android phone
    public string Model => "Pixel 7";
    public string Manufacturer => "Google";
    string IDeviceInfo.Name => "Host phone";
    string IDeviceInfo.VersionString => "14";
    Version IDeviceInfo.Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Physical;

    // AppInfo
    public string PackageName => "com.obsalia.mobile";
    string IAppInfo.Name => "ObsaLia";
    string IAppInfo.VersionString => AppVersion;
    Version IAppInfo.Version => Version.Parse(AppVersion);
    public string BuildString => AppBuild;
    public void ShowSettingsUI() => Record("AppSettings", "open the app's settings");
    /// <summary>
    /// Always Light here, whereas Essentials on Android reports the system's current theme.
    /// </summary>
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    // Connectivity
    public IEnumerable<ConnectionProfile> ConnectionProfiles =>
        NetworkAccess == NetworkAccess.None ? Array.Empty<ConnectionProfile>() : new[] { ConnectionProfile.WiFi };
    /// <summary>
    /// Never raised in this stub, even when NetworkAccess is set, unlike Essentials on Android,
    /// which raises it when the connection changes.
    /// </summary>
    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;

    // FileSystem
    public string CacheDirectory => Path.Combine(Folder, "cache");
    public string AppDataDirectory => Path.Combine(Folder, "files");
    /// <summary>
    /// Reads the file from the program's base directory, whereas Essentials on Android reads it
    /// from the app package's assets.
    /// </summary>
    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));

    // Geolocation
    public Task<Location?> GetLastKnownLocationAsync() => Task.FromResult(Location);
    /// <summary>
    /// The request's accuracy and timeout and the cancel token are ignored, and the set Location
    /// comes back at once. Essentials on Android asks the platform for a fix and honours the
    /// timeout and the token.
    /// </summary>
    public Task<Location?> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Location);
    public bool IsListeningForeground { get; private set; }
    public bool IsEnabled => true;
    public event EventHandler<GeolocationLocationChangedEventArgs>? LocationChanged;
    public event EventHandler<GeolocationListeningFailedEventArgs>? ListeningFailed;
    /// <summary>
    /// Only sets the flag: LocationChanged is never raised here, while Essentials on Android raises
    /// it as new fixes arrive.
    /// </summary>
    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(IsListeningForeground = true);
    public void StopListeningForeground() => IsListeningForeground = false;

    // MediaPicker: hands a small PNG it writes into the cache folder
    public bool IsCaptureSupported => true;
    /// <summary>
    /// No picker is shown and the options are ignored. Every call writes the same PNG into the
    /// cache folder and returns it, where Essentials on Android opens the camera or gallery and
    /// gives null if the user cancels.
    /// </summary>
    Task<FileResult?> Photo(string how)
    {
        var path = Path.Combine(CacheDirectory, $"photo-{Guid.NewGuid():N}.png");
        File.WriteAllBytes(path, Png);
        Record("MediaPicker", $"{how} {Path.GetFileName(path)}", path);
        return Task.FromResult<FileResult?>(new FileResult(path, "image/png"));
    }
    public Task<FileResult?> PickPhotoAsync(MediaPickerOptions? options = null) => Photo("pick photo");
    public Task<FileResult?> CapturePhotoAsync(MediaPickerOptions? options = null) => Photo("capture photo");
    public async Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions? options = null) =>
        await Photo("pick photos") is { } f ? new List<FileResult> { f } : new List<FileResult>();
    /// <summary>
    /// Video picking and capture give nothing here, as if the user cancelled, without showing the
    /// picker that Essentials on Android would open.
    /// </summary>
    public Task<FileResult?> PickVideoAsync(MediaPickerOptions? options = null) => Task.FromResult<FileResult?>(null);
    public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions? options = null) => Task.FromResult(new List<FileResult>());
    public Task<FileResult?> CaptureVideoAsync(MediaPickerOptions? options = null) => Task.FromResult<FileResult?>(null);

    /// <summary>A 2×2 opaque PNG.</summary>
    public static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAFklEQVR4nGP8z8DAwMDAxMDAwMDAAAANHQEDasKb6QAAAABJRU5ErkJggg==");

    // Clipboard
    public bool HasText => !string.IsNullOrEmpty(ClipboardText);
    public Task SetTextAsync(string? text)
    {
        ClipboardText = text;
        Record("Clipboard", text ?? "");
        ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }
    public Task<string?> GetTextAsync() => Task.FromResult(ClipboardText);
    public event EventHandler<EventArgs>? ClipboardContentChanged;

    // Email, Sms, PhoneDialer
    public bool IsComposeSupported => true;
    public Task ComposeAsync(EmailMessage? message)
    {
        Record("Email", $"to {string.Join(",", message?.To ?? new())} \"{message?.Subject}\" {message?.Body}", message);
        return Task.CompletedTask;
    }
    public Task ComposeAsync(SmsMessage? message)
    {
        Record("Sms", $"to {string.Join(",", message?.Recipients ?? new())} {message?.Body}", message);
        return Task.CompletedTask;
    }
    public bool IsSupported => true;
    public void Open(string number) => Record("PhoneDialer", number);

    // Browser
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        // Only recorded: no browser opens and every call gives true, unlike Essentials on Android,
        // which launches a browser.
        Record("Browser", uri.ToString(), uri);
        return Task.FromResult(true);
    }

    // Map
    public Task OpenAsync(double latitude, double longitude, MapLaunchOptions options)
    {
        Record("Map", $"{latitude},{longitude} {options?.Name}", new Location(latitude, longitude));
        return Task.CompletedTask;
    }
    public Task OpenAsync(Placemark placemark, MapLaunchOptions options)
    {
        Record("Map", $"{placemark.Thoroughfare} {placemark.Locality} {placemark.AdminArea} {placemark.PostalCode} {options?.Name}".Trim(), placemark);
        return Task.CompletedTask;
    }
    public async Task<bool> TryOpenAsync(double latitude, double longitude, MapLaunchOptions options)
    {
        await OpenAsync(latitude, longitude, options);
        return true;
    }
    public async Task<bool> TryOpenAsync(Placemark placemark, MapLaunchOptions options)
    {
        await OpenAsync(placemark, options);
        return true;
    }

    // Share
    public Task RequestAsync(ShareTextRequest request)
    {
        Record("Share", $"{request.Title} {request.Text} {request.Uri}".Trim(), request);
        return Task.CompletedTask;
    }
    public Task RequestAsync(ShareFileRequest request)
    {
        Record("Share", $"{request.Title} file {request.File?.FileName}".Trim(), request);
        return Task.CompletedTask;
    }
    public Task RequestAsync(ShareMultipleFilesRequest request)
    {
        Record("Share", $"{request.Title} files {string.Join(",", request.Files?.Select(f => f.FileName) ?? [])}".Trim(), request);
        return Task.CompletedTask;
    }

    // DeviceDisplay: a 1080×2400 phone at density 2.625, portrait
    public bool KeepScreenOn { get; set; }
    public DisplayInfo MainDisplayInfo { get; } =
        new(1080, 2400, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
    public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged;
}
