/*
 * Receives Firebase messages and shows them as Android notifications that open MainActivity when
 * tapped. A message with a notification part is shown under its own tag. If its data also holds a
 * camel-case JSON "meet-item" with a name, that meet is stored in the meet-information view model.
 * A data-only message shows its first data value through SendNotification under a fixed title.
 * Token refreshes are handed to LTMFirebaseIIDService so the hub registration moves to the new
 * token.
 */
using System;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using Firebase.Messaging;
using LivetimingHub;
using LivetimingHub.Models;
using LivetimingHub.ViewModels;
using SwimLaneLive.Client;

namespace LivetimingMedleyReader.Droid
{
	// Android -> Service

    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class LTMFirebaseMessaging : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";

        // Token refreshes come to this service; the device registers anew with the new token.
        public override void OnNewToken(string token) => new LTMFirebaseIIDService().OnNewToken(token);

        public override void OnMessageReceived(RemoteMessage message)
        {
            if (message is null)
				return;
            
            // Notification messages are handled completely in this branch and return before the
            // data-only path below.
            if (message.GetNotification() != null)
            {
                Log.Debug(TAG, $"From: {message.From}");
                Log.Debug(TAG, $"Notification Message Body: {message.GetNotification().Body}");                      

                using Intent intent = new Intent(this, typeof(MainActivity));
                // ClearTop brings an already running MainActivity to the front and finishes the
                // activities above it instead of starting another copy.
                intent.AddFlags(ActivityFlags.ClearTop);  //SingleTop

                // OneShot lets this pending intent fire only once; request code 0 is the same one
                // SendNotification uses.
                PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);

                String messageBody = message.GetNotification().Body;

                using var notificationStyle = new NotificationCompat.BigTextStyle();
                // A body with two or more periods gets the full text as the expanded view and its
                // first sentence as the summary. For example, "Heat 3 done. Next: 100m. Lane 4."
                // summarises to "Heat 3 done". A body with one period or none becomes the summary
                // only.
                if (messageBody.Count(x => x == '.') > 1)
                {
                    notificationStyle.BigText(messageBody);
                    notificationStyle.SetSummaryText(messageBody.Substring(0, messageBody.IndexOf(".", StringComparison.Ordinal)));
                }
                else
                {
                    notificationStyle.SetSummaryText(messageBody);
                }

                var defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
                using var notificationBuilder = new NotificationCompat.Builder(this)
                                .SetSmallIcon(Resource.Drawable.notification_icon_small)
                                .SetContentText(messageBody)
                                .SetAutoCancel(true)
                                .SetStyle(notificationStyle)
                                .SetSound(defaultSoundUri)
                                .SetContentIntent(pendingIntent);

                // Channel ids exist from API level 26, so older devices skip this call.
                if ((int)Build.VERSION.SdkInt >= 26)
                {
                    notificationBuilder.SetChannelId("primary_channel");
                }

                NotificationManager notificationManager = NotificationManager.FromContext(this);

                // Android identifies a notification by tag plus id, so a later message with the
                // same tag replaces this one, while different tags stack.
                notificationManager?.Notify(message.GetNotification().Tag, 0, notificationBuilder.Build());

                // The meet item is applied only when the JSON names a meet; camel-case naming maps
                // a JSON "name" to Name.
                if (message.Data.ContainsKey("meet-item"))
                {
                    string jsonMeetItem = message.Data["meet-item"];
                    if (!string.IsNullOrEmpty(jsonMeetItem))
                    {
                        var options = new JsonSerializerOptions();
                        options.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
                        var meetItem = JsonSerializer.Deserialize<MeetItem>(jsonMeetItem, options);
                        if (!string.IsNullOrEmpty(meetItem.Name))
                        {
                            // The received meet is assigned to whichever view model instance the
                            // shared provider returns, and nothing happens if none is registered.
                            var vm = (IMeetInformationViewModel)ServicesConfiguration.ServiceProvider.GetService(typeof(IMeetInformationViewModel));
                            if (vm != null)
                            {
                                vm.MeetItem = meetItem;
                            }
                        }
                    }
                }

                return;
            }

            // Data-only messages show just the first value the data map enumerates, whatever its
            // key.
            if (message.Data.Count > 0)
            {
                SendNotification(message.Data.Values.First());
            }
        }

        /// <summary>
        /// https://github.com/Azure/azure-docs/blob/master/articles/notification-hubs/notification-hubs-xamarin-notify-firebase.md
        /// </summary>
        void SendNotification(string messageBody)
        {
            using Intent intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);

            PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);

            // Same period rule as above: two or more periods show the full text expanded, with the
            // text before the first period as summary.
            using var notificationStyle = new NotificationCompat.BigTextStyle();
            if (messageBody.Count(x => x == '.') > 1)
            {
                notificationStyle.BigText(messageBody);
                notificationStyle.SetSummaryText(messageBody.Substring(0, messageBody.IndexOf(".", StringComparison.Ordinal)));
            }
            else
            {
                notificationStyle.SetSummaryText(messageBody);
            }

            var defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
            using var notificationBuilder = new NotificationCompat.Builder(this)
                            .SetSmallIcon(Resource.Drawable.notification_icon_small)
                            .SetContentText(messageBody)
                            .SetAutoCancel(true)
                            .SetStyle(notificationStyle)
                            .SetSound(defaultSoundUri)
                            .SetContentTitle("Azure Test Message")
                            .SetShowWhen(false)
                            .SetContentIntent(pendingIntent);

            if ((int)Build.VERSION.SdkInt >= 26)
            {
                notificationBuilder.SetChannelId("primary_channel");
            }

            NotificationManager notificationManager = NotificationManager.FromContext(this);
            // Without a tag, the fixed id 0 makes each data-only notification replace the previous
            // untagged one.
            int notificationId = 0;
            notificationManager.Notify(notificationId, notificationBuilder.Build());
        }
    }
}
