/*
 * Signs a user in to the server, keeps the resulting session in memory and in platform secure
 * storage, and restores it later. Authenticate and SubmitOneTimeCode post login requests carrying
 * device, app-version and push-token details. On an "AUTHENTICATED" reply,
 * CacheAuthenticationSession fills the public sessionResponse and sessionToken fields and stores
 * both the full response and a derived credentials record. AttemptToReauthenticate tries three
 * sources in turn: extending the stored session, credentials from a legacy cache file, then the
 * stored credentials record. Other services read sessionResponse directly, so one of these sign-in
 * paths must succeed before they are called.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using static ObsaLia.Api;
using ObsaLia.Models;

namespace ObsaLia.Services;

public class AuthenticationService
{
    private readonly HttpClient httpClient;
    private readonly ObsaLia.Services.Partials.FirebaseTokenService firebaseTokenService;

    public AuthenticationService(HttpClient httpClient, ObsaLia.Services.Partials.FirebaseTokenService firebaseTokenService)
    {
        this.httpClient = httpClient;
        this.firebaseTokenService = firebaseTokenService;
    }

    /// <summary>
    /// Secure storage keys: the first holds the whole serialized login response, the second the
    /// credentials record that AttemptToReauthenticate replays for a silent login.
    /// </summary>
    public static readonly string secureStorageKey = "authenticationResponse";
    public static readonly string credentialsSecureStorageKey = "authenticationCredentials";

    /// <summary>
    /// Set only by CacheAuthenticationSession and cleared by LogOut. ExtendSession restores it from
    /// storage by re-caching, but GetCachedAuthenticationSession alone never assigns it, so it can
    /// be null while storage still holds a session.
    /// </summary>
    public AuthenticationEndpointResponse? sessionResponse;
    public string? sessionToken;

    /// <summary>
    /// Both strings are space-joined, and every DeviceInfo value is read with null-conditional
    /// access. If the device is unavailable, each string holds only its separating spaces instead
    /// of throwing.
    /// </summary>
    private (string, string) GetDeviceInfoSummaries()
    {
        var device = DeviceInfo.Current;

        var deviceInfoSummary = $"{device?.Model} {device?.Idiom} {device?.DeviceType} {device?.Manufacturer} {device?.Name}";

        var versionSummary = $"{device?.Platform} {device?.VersionString}";

        return (deviceInfoSummary, versionSummary);
    }

    private string GetAppVersionAndBuild()
    {
        // Joins version and build with a dot, so version "1.4" and build "12" give "1.4.12".
        return VersionTracking.CurrentVersion + "." + VersionTracking.CurrentBuild;
    }

    /// <summary>
    /// The property names become the JSON field names, so the legacy file and the stored record
    /// must both use this shape. When CacheAuthenticationSession builds one, companyName holds the
    /// numeric company id as text.
    /// </summary>
    private record Credentials(string companyName, string username, string password);

    /// <summary>
    /// Returns null when the legacy file is missing. It decrypts the whole file with AES using a
    /// fixed key and IV, under the library's default CBC mode and PKCS7 padding. Any failure (bad
    /// padding, invalid JSON or a blank field) also yields null, so callers treat an unreadable
    /// file the same as an absent one.
    /// </summary>
    private async Task<Credentials?> GetCredentialsFromOldAppCache()
    {
        var filePath = Path.Join(FileSystem.CacheDirectory, "credentialCache.json");
        if (!File.Exists(filePath)) return null;
        var json = await File.ReadAllBytesAsync(filePath);

        try
        {
            using var aesAlg = Aes.Create();
            using var decryptor = aesAlg.CreateDecryptor(rgbKey: Encoding.UTF8.GetBytes("YOUR_AES_KEY_16B"), rgbIV: Encoding.UTF8.GetBytes("Today 02/06/2023"));
            var decryptedBytes = decryptor.TransformFinalBlock(json, 0, json.Length);
            var credentials = JsonSerializer.Deserialize<Credentials>(Encoding.UTF8.GetString(decryptedBytes));
            // This throw is caught a few lines below, so incomplete credentials come back as null
            // exactly like undecryptable ones.
            if (credentials == null || string.IsNullOrWhiteSpace(credentials.companyName) || string.IsNullOrWhiteSpace(credentials.username) || string.IsNullOrWhiteSpace(credentials.password))
            {
                throw new Exception("Credentials are incomplete :(");
            }
            return credentials;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Only called after a login with the legacy credentials succeeds, so the file is used for at
    /// most one successful migration.
    /// </summary>
    private void ClearOldAppCache()
    {
        var filePath = Path.Join(FileSystem.CacheDirectory, "credentialCache.json");
        if (!File.Exists(filePath)) return;
        File.Delete(filePath);
    }

    /// <summary>
    /// Any status other than "AUTHENTICATED", or a null reply, returns false without touching the
    /// fields or storage, so any previous session stays in place. On success the in-memory fields
    /// are set before the two storage writes.
    /// </summary>
    private async Task<bool> CacheAuthenticationSession(AuthenticationEndpointResponse? authenticationEndpointResponse)
    {
        if (authenticationEndpointResponse == null || authenticationEndpointResponse.authenticationStatus != "AUTHENTICATED")
        {
            return false;
        }

        sessionResponse = authenticationEndpointResponse;

        sessionToken = authenticationEndpointResponse.sessionToken;

        var serialized = JsonSerializer.Serialize(authenticationEndpointResponse);
        await SecureStorage.Default.SetAsync(secureStorageKey, serialized);

        // The saved username is the badge number or the alternate credential, as useBadgeNumber
        // selects. The saved password is pinNumber. Re-login therefore replays what the server
        // returned, not what the user typed.
        var badgeOrAlt = authenticationEndpointResponse.useBadgeNumber ? authenticationEndpointResponse.badgeNumber : authenticationEndpointResponse.alternateCredential;

        var credentials = new Credentials(authenticationEndpointResponse.companyId.ToString(), badgeOrAlt, authenticationEndpointResponse.pinNumber);

        var serializedCredentials = JsonSerializer.Serialize(credentials);
        await SecureStorage.Default.SetAsync(credentialsSecureStorageKey, serializedCredentials);

        return true;
    }

    /// <summary>
    /// Yields null if the storage read throws, the entry is missing or blank, or the JSON does not
    /// parse. It never assigns sessionResponse.
    /// </summary>
    private async Task<AuthenticationEndpointResponse?> GetCachedAuthenticationSession()
    {
        string? serialized = null;
        try
        {
            serialized = await SecureStorage.Default.GetAsync(secureStorageKey);
        }
        catch
        {
            return null;
        }
        if (serialized == null || string.IsNullOrWhiteSpace(serialized)) return null;
        try
        {
            return JsonSerializer.Deserialize<AuthenticationEndpointResponse>(serialized);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The HTTP status code is not checked, and the body is parsed regardless. Transport errors are
    /// rethrown with a prefixed message. A parse failure, a null reply or null meta each throw. If
    /// success is false or hasException is true, the server's message is thrown. A successful meta
    /// whose status is not "AUTHENTICATED" returns false instead of throwing.
    /// </summary>
    public async Task<bool> Authenticate(string companyName, string username, string password)
    {
        var firebaseToken = await firebaseTokenService.GetToken();
        var (deviceInfo, osType) = GetDeviceInfoSummaries();
        var appVersionAndBuild = GetAppVersionAndBuild();

        var requestEndpoint = new AuthenticationEndpointRequest(companyName, username, password, "MOBILEAPP", "MOBILEAPP", fcmToken: firebaseToken, callback: null, deviceInfo: deviceInfo, osType: osType, appVersion: appVersionAndBuild, notificationIds: null);

        string content;
        try {
            var response = await httpClient!.PostAsJsonAsync(Endpoint.authenticate, requestEndpoint);
            content = await response.Content.ReadAsStringAsync();
        } catch (Exception e) {
            throw new Exception("An error occurred while attempting to communicate with the server: " + e.Message);
        }
        
        AuthenticationEndpointResponse? responseObject = null;

        try {
            responseObject = JsonSerializer.Deserialize<AuthenticationEndpointResponse>(content);
        } catch {
            throw new Exception("Failed to parse authentication response");
        }

        if (responseObject == null || responseObject.meta == null) {
            throw new Exception("Authentication response was empty");
        }
        
        if (responseObject.meta!.success == false || responseObject.meta?.hasException == true) {
            throw new Exception(responseObject.meta!.message);
        }
        return await CacheAuthenticationSession(responseObject);
    }

    /// <summary>
    /// Private overload used by AttemptToReauthenticate to replay a stored or legacy credentials
    /// record.
    /// </summary>
    private async Task<bool> Authenticate(Credentials credentials)
    {
        return await Authenticate(credentials.companyName, credentials.username, credentials.password);
    }

    /// <summary>
    /// Requires an in-memory session. Only after the endpoint call succeeds does it set
    /// hasNotificationPreferenceSetToMobile on that same object and re-cache it, which rewrites
    /// both storage entries. A failed call propagates and leaves the flag unchanged.
    /// </summary>
    public async Task SetNotificationPreference()
    {
        var authenticationResponse = sessionResponse ?? throw new Exception("No session found");
        var requestEndpoint = new SetNotificationPreferenceRequest(authenticationResponse.companyId, authenticationResponse.sessionToken);

        try
        {
            await GetFromEndpoint<SetNotificationPreferenceRequest, SetNotificationPreferenceResponse>(httpClient, Endpoint.setNotificationPreference, requestEndpoint, this);
            authenticationResponse.hasNotificationPreferenceSetToMobile = true;
            await CacheAuthenticationSession(authenticationResponse);
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Reads the session from storage, not memory, and throws if none is stored. Only a reply with
    /// hasException aborts. A deserialization error also propagates, and in both cases storage is
    /// left intact.
    /// </summary>
    public async Task<bool> LogOut()
    {
        var authData = await GetCachedAuthenticationSession();
        if (authData == null)
        {
            throw new Exception("Authentication data does not exist");
        }

        var badgeOrAlt = authData.useBadgeNumber ? authData.badgeNumber : authData.alternateCredential;

        var firebaseToken = await firebaseTokenService.GetToken();
        var request = new LogoutEndpointRequest()
        {
            username = badgeOrAlt,
            sessionToken = authData.sessionToken,
            companyId = authData.companyId,
            fcmToken = firebaseToken,
        };

        var response = await httpClient.PostAsJsonAsync(Endpoint.logOut, request);
        var content = await response.Content.ReadAsStringAsync();

        var logOutResponse = JsonSerializer.Deserialize<LogoutUserDataResponse?>(content);
        if (logOutResponse?.meta?.hasException == true)
        {
            throw new Exception("An exception occurred during log out: " + logOutResponse.meta.message);
        }
        // Both entries are removed so AttemptToReauthenticate cannot silently log the user back
        // in; the old-app cache file is not touched here. The in-memory session goes too.
        SecureStorage.Default.Remove(secureStorageKey);
        SecureStorage.Default.Remove(credentialsSecureStorageKey);
        sessionResponse = null;
        sessionToken = null;
        return true;
    }

    /// <summary>
    /// Returns false when no session is stored, the HTTP status is not a success, the reply flags
    /// fail, or anything throws. On success it re-caches the unchanged stored response, which puts
    /// the same session token back into memory.
    /// </summary>
    public async Task<bool> ExtendSession()
    {
        var authenticationResponse = await GetCachedAuthenticationSession();

        if (authenticationResponse == null)
        {
            return false;
        }

        var request = new ExtendSessionRequest()
        {
            companyId = authenticationResponse.companyId,
            sessionToken = authenticationResponse.sessionToken
        };

        try
        {
            var response = await httpClient.PostAsJsonAsync(Endpoint.extendSession, request);
            if (!response.IsSuccessStatusCode)
            {
                return false;
            }
            var content = await response.Content.ReadAsStringAsync();
            var responseObj = JsonSerializer.Deserialize<ExtendSessionResponse>(content);
            if (responseObj != null && responseObj.success && !responseObj.hasException)
            {
                return await CacheAuthenticationSession(authenticationResponse);
            }
        }
        catch
        {
            return false;
        }
        return false;
    }

    /// <summary>
    /// Each stage's exceptions are written to the console and the next stage is then tried. The
    /// result is false only if all three fail, and the first success returns immediately.
    /// </summary>
    public async Task<bool> AttemptToReauthenticate()
    {
        try
        {
            if (await ExtendSession())
            {
                return true;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }

        try
        {
            var credentialsFromOldAppCache = await GetCredentialsFromOldAppCache();
            if (credentialsFromOldAppCache != null)
            {
                var oldCredsResult = await Authenticate(credentialsFromOldAppCache);
                if (oldCredsResult)
                {
                    ClearOldAppCache();
                    return true;
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }

        try
        {
            // This entry is written by CacheAuthenticationSession on every successful login, so it
            // reflects the most recent session.
            var serializedCreds = await SecureStorage.Default.GetAsync(credentialsSecureStorageKey);
            if (serializedCreds != null)
            {
                var credentials = JsonSerializer.Deserialize<Credentials>(serializedCreds);
                if (credentials != null)
                {
                    var authResult = await Authenticate(credentials);
                    if (authResult)
                    {
                        return true;
                    }
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
        return false;
    }

    /// <summary>
    /// Needs no session. It throws on a null reply, null meta, an unsuccessful meta (using the
    /// server message), or an empty options list (using the user-facing guidance text). Otherwise
    /// each option is mapped through FromExternal.
    /// </summary>
    public async Task<List<OneTimeLoginEmployeeOption>> RequestOneTimeCodeOptions(DateTime dateOfBirth, string ssn)
    {
        var request = new RequestLoginWithOneTimeCodeRequest(dateOfBirth, ssn);
        try
        {
            var response = await httpClient.PostAsJsonAsync(Endpoint.requestOneTimeCodeLogin, request);
            var oneTimeCodeResponse = await response.Content.ReadFromJsonAsync<RequestLoginWithOneTimeCodeResponse>() ?? throw new Exception("Response was empty");
            if (oneTimeCodeResponse.meta == null)
            {
                throw new Exception("Response metadata is empty");
            }
            if (!oneTimeCodeResponse.meta.success)
            {
                throw new Exception(oneTimeCodeResponse.meta.message);
            }
            if (oneTimeCodeResponse.options == null || !oneTimeCodeResponse.options.Any())
            {
                throw new Exception("No contact options found. Contact your administrator to enter a cell phone number on your profile to use One-Time Code login in the future. In the meantime, use Credentials login.");
            }
            return oneTimeCodeResponse.options.Select((o) => OneTimeLoginEmployeeOption.FromExternal(o)).ToList();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Completes silently on success; every failure surfaces as an exception with the server
    /// message where one is given.
    /// </summary>
    public async Task SendOneTimeCode(long companyId, string userId)
    {
        var request = new SendOneTimeCodeRequest(companyId, userId);
        try
        {
            var response = await httpClient.PostAsJsonAsync(Endpoint.sendOneTimeCodeLogin, request);
            var sendOneTimeCodeResponse = await response.Content.ReadFromJsonAsync<SendOneTimeCodeResponse>() ?? throw new Exception("Response was empty");
            if (sendOneTimeCodeResponse.meta == null)
            {
                throw new Exception("Response metadata is empty");
            }
            if (!sendOneTimeCodeResponse.meta.success)
            {
                throw new Exception(sendOneTimeCodeResponse.meta.message);
            }
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Sends the same device, version and push-token details as Authenticate. A successful reply is
    /// cached as the session, and the method returns false if its status is not "AUTHENTICATED".
    /// </summary>
    public async Task<bool> SubmitOneTimeCode(long companyId, string userId, string oneTimeCode)
    {
        var firebaseToken = await firebaseTokenService.GetToken();
        var (deviceInfo, osType) = GetDeviceInfoSummaries();
        var appVersionAndBuild = GetAppVersionAndBuild();

        var request = new SubmitOneTimeCodeRequest(companyId, userId, oneTimeCode, deviceInfo: deviceInfo, osType: osType, appVersion: appVersionAndBuild, fcmToken: firebaseToken);
        try
        {
            var response = await httpClient.PostAsJsonAsync(Endpoint.submitOneTimeCodeLogin, request);
            var submitOneTimeCodeResponse = await response.Content.ReadFromJsonAsync<SubmitOneTimeCodeResponse>() ?? throw new Exception("Response was empty");
            if (submitOneTimeCodeResponse.meta == null)
            {
                throw new Exception("Response metadata is empty");
            }
            if (!submitOneTimeCodeResponse.meta.success)
            {
                throw new Exception(submitOneTimeCodeResponse.meta.message);
            }
            return await CacheAuthenticationSession(submitOneTimeCodeResponse);

        }
        catch
        {
            throw;
        }
    }
}
