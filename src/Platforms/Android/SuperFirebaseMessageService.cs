/*
 * Receives Firebase Cloud Messaging messages and turns each one's notification title and body into
 * a local Android notification. OnMessageReceived passes the message's notification part and data
 * map to SendNotification. SendNotification copies every data pair into an intent for
 * MainActivity, wraps it in a one-shot PendingIntent, makes sure the channel exists and posts the
 * notification. Any exception on that path is written to a text file in the cache directory
 * instead of escaping the service.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.Content;
using Firebase.Messaging;
using System.IO;
using System.Runtime;

namespace ObsaLia.Platforms.Android
{
    /// <summary>
    /// Exported with the messaging-event intent filter so Firebase can deliver messages to this
    /// service.
    /// </summary>
    [Service(Exported = true)]
    [IntentFilterAttribute(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    class SuperFirebaseMessageService : FirebaseMessagingService
    {
        void SendNotification(string messageTitle, string messageBody, IDictionary<string, string> data)
        {
            var intent = new Intent(this, typeof(MainActivity));
            // SingleTop reuses MainActivity when it is already at the top of the stack, so the
            // extras arrive as a new intent rather than as a second activity instance.
            intent.AddFlags(ActivityFlags.SingleTop);
            foreach (string key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
            }

            // The receipt time in milliseconds is both the request code and the notification id, so
            // PendingIntents keep their own extras and notifications do not replace each other.
            // Android 12+ requires Immutable or Mutable.
            var notificationId = (int)(System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() % int.MaxValue);
            var pendingIntent = PendingIntent.GetActivity(this, notificationId, intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);

            var notificationManager = AndroidX.Core.App.NotificationManagerCompat.From(this);

            string channelId = "foreground_notification_channel";
            string channelName = "Foreground Notifications";

            // The channel is created only when this lookup finds none, so later messages reuse the
            // existing channel and its settings.
            global::Android.App.NotificationChannel? notificationChannel = notificationManager.GetNotificationChannel(channelId);
            if (notificationChannel == null)
            {
                notificationChannel = new NotificationChannel(channelId, channelName, NotificationImportance.Default)
                {
                    Description = "Notification channel for sending foreground notifications"
                };
                notificationManager.CreateNotificationChannel(notificationChannel);
            }

            var notification = new AndroidX.Core.App.NotificationCompat.Builder(this, channelId)
                .SetSmallIcon(Resource.Drawable.notification_icon)
                .SetContentTitle(messageTitle)
                .SetContentText(messageBody)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
                .Build();

            // Notifying with an id already shown replaces that notification.
            notificationManager.Notify(notificationId, notification);
        }

        // The refreshed token is only logged, without its value, and is not sent anywhere from
        // here.
        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);
            global::Android.Util.Log.Debug(nameof(SuperFirebaseMessageService), "Refreshed token");
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                var notification = message.GetNotification();
                SendNotification(notification.Title, notification.Body, message.Data);
            }
            catch (Exception ex)
            {
                // Each failure overwrites the same file, so only the latest exception is kept; an
                // error while writing it is swallowed so the handler itself does not throw.
                string filePath = Path.Combine(FileSystem.CacheDirectory, "firebaseException.txt");
                try
                {
                    File.WriteAllText(filePath, ex.ToString());
                }
                catch { }
            }
        }
    }
}
