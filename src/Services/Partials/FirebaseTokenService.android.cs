/*
 * Fetches the Firebase Cloud Messaging registration token on Android by awaiting the Java task and
 * converting its string.
 */
namespace ObsaLia.Services.Partials;
using Android.Gms.Extensions;
using Firebase.Messaging;
using Java.Lang;
using System.Threading.Tasks;

public class FirebaseTokenService
{
    public async Task<string> GetToken()
    {
        var androidToken = await FirebaseMessaging.Instance.GetToken().AsAsync<Java.Lang.String>();
        return androidToken.ToString();
    }
}
