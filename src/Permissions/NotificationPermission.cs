#if ANDROID
using Android.OS;
#endif
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.ApplicationModel;

namespace ObsaLia.Permissions
{
    public class NotificationPermission : Microsoft.Maui.ApplicationModel.Permissions.BasePlatformPermission
    {
#if ANDROID
        /// <summary>
        /// POST_NOTIFICATIONS is a runtime permission from Android 13 (API 33).
        /// </summary>
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new List<(string androidPermission, bool isRuntime)>
        {
            (global::Android.Manifest.Permission.PostNotifications, true)
        }.ToArray();

        public override async Task<PermissionStatus> RequestAsync()
        {
            string[] requestPermissions = new[] { global::Android.Manifest.Permission.PostNotifications };
            var results = await DoRequest(requestPermissions);

            // Any denial yields Denied. Otherwise Granted, including when no results come back.
            return results.GrantResults.Any(gr => gr == global::Android.Content.PM.Permission.Denied) ? PermissionStatus.Denied : PermissionStatus.Granted;
        }
#endif
    }
}
