/*
 * Each time the launcher activity is created, it checks for Google Play Services and then
 * registers a notification channel for push messages. A missing service that the user can fix is
 * only logged. One that can't be fixed also closes the activity.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Microsoft.Maui;

namespace ObsaLia;

/// <summary>
/// SingleTop reuses the activity when it is already on top, and the listed configuration changes
/// don't recreate it, so OnCreate doesn't rerun on rotation.
/// </summary>
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
    public bool IsPlayServicesAvailable()
    {
        int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);

        // Any result other than Success returns false.
        if (resultCode != ConnectionResult.Success)
        {
            if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                Log.Debug("HTMainActivity", GoogleApiAvailability.Instance.GetErrorString(resultCode));
            else
            {
                Log.Debug("HTMainActivity", "This device is not supported");
                // Finish closes the activity, yet the method still returns false to its caller.
                Finish();
            }
            return false;
        }
        else
        {
            Log.Debug("HTMainActivity", "Google Play Services is available.");
            return true;
        }
    }

    private void CreateNotificationChannel()
    {
        // Notification channels exist only from Android 8.0 (Oreo), so older versions skip this.
        if (Build.VERSION.SdkInt < BuildVersionCodes.O)
        {
            return;
        }

        var channelId = "my_notification_channel";
        var channelName = "FCM Notifications";
        var channelDescription = "Firebase Cloud Messages appear in this channel";
        var channel = new NotificationChannel(channelId, channelName, NotificationImportance.Default)
        {
            Description = channelDescription
        };

        var notificationManager = (NotificationManager?)GetSystemService(NotificationService);
        if (notificationManager == null) {
            return;
        }
        
        // Registering the same channel id on every launch doesn't create a duplicate channel.
        notificationManager.CreateNotificationChannel(channel);
    }

    /// <summary>
    /// The overload Android calls on every launch, so the checks run each time the activity starts.
    /// </summary>
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // The result is ignored, so the channel is created even when the check fails.
        IsPlayServicesAvailable();
        CreateNotificationChannel();
    }
}
