/*
 * Builds the Azure Notification Hub tags for this device from the push settings and registers the
 * Firebase token under them. OnNewToken passes a refreshed token into SendRegistrationToServer.
 * That method falls back to the current Firebase instance token when it gets none and clears the
 * token's existing registrations. It then collects meet tags for the meet held by the
 * meet-information view model and one tag per favourite swimmer, and registers the token with the
 * whole set.
 */
using Android.App;
using Android.Util;
using Firebase.Iid;
using WindowsAzure.Messaging;
using System;
using System.Collections.Generic;
using LivetimingHub;
using Firebase.Messaging;
using System.Linq;
using LivetimingHub.ViewModels;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using LivetimingHub.Helpers;

namespace LivetimingMedleyReader.Droid
{
    // Android -> Service

    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class LTMFirebaseIIDService : FirebaseMessagingService
    {
        const string TAG = "LTMFirebaseIIDService";

        // Resolved from ServicesConfiguration.ServiceProvider on every read rather than cached, so
        // it follows whatever provider StartUp.Init stored there.
        private static IMeetInformationViewModel MeetInformationViewModel
        {
            get => (IMeetInformationViewModel)ServicesConfiguration.ServiceProvider.GetService(typeof(IMeetInformationViewModel));
        }

        public override void OnNewToken(string refreshedToken)
        {
            base.OnNewToken(refreshedToken);

            Log.Debug(TAG, "Refreshed token: " + refreshedToken);
            SendRegistrationToServer(refreshedToken);
        }

        /// <summary>
        /// Oppdaterer lista med meets og events som individuelle noftifikasjoner med en tag for medleyen
        /// </summary>
        /// <param name="token"></param>
        public void SendRegistrationToServer(string token = "")
        {
            // An empty or omitted token means the caller has none at hand, so the current Firebase
            // instance token is used instead.
            if (string.IsNullOrEmpty(token))
            {
                token = FirebaseInstanceId.Instance.Token;
            }

            Log.Verbose(TAG, "GCM Registered: " + token);

            // The hub is disposed when the method leaves, including the early return for an empty
            // tag list.
            using var hub = new NotificationHub(GlobalConstants.NotificationHubName, GlobalConstants.NotificationHubListenConnectionString, Application.Context);

            try
            {
                // A failure here is only logged, so tag building still goes on.
                hub.UnregisterAll(token);
            }
            catch (Exception e)
            {
                Log.Error(TAG, e.Message);
            }

            // Kode for å sette opp abonnement basert på LTMSettings
            List<string> tags = new List<string>();
            var meetEventsViewModel = (IMeetEventsViewModel)StartUp.ServiceProvider.GetService(typeof(IMeetEventsViewModel));

            // Meet tags need both a selected meet and meet-event pushes turned on; the id is
            // upper-cased, so an id "ab12" gives "MEETID:AB12" and "MEETEVENTS:AB12".
            if (!string.IsNullOrEmpty(MeetInformationViewModel.Id) && LTMSettings.PushNotificationCurrentMeetEvents)
            {
                tags.Add("MEETID:" + MeetInformationViewModel.Id.ToUpperInvariant());

                if (LTMSettings.PushNotificationCurrentMeetEvents)
                {
                    // Push for queuefølgjing på Events for strMeetItemId
                    tags.Add("MEETEVENTS:" + MeetInformationViewModel.Id.ToUpperInvariant());
                }
            }

            if (LTMSettings.PushNotificationFavoriteSwimmer)
            {
                foreach (var item in LTMSettings.FavoriteSwimmers.ToList())
                {
                    // After upper-casing, every character that is not an ASCII letter, digit or
                    // one of - _ @ # . : becomes '#', so "Ås 12" becomes "#S#12".
                    string pattern = @"[^\x41-\x5a\x61-\x7a0-9\-_@#.:]";
                    string replacement = "#";

                    var tag = Regex.Replace(item.ToUpperInvariant(), pattern, replacement);

                    tags.Add(tag);
                }
            }

            try
            {
                // Registrations are cleared once more right before registering, and an empty tag
                // list ends here, leaving the token with no registration at all.
                hub.UnregisterAll(token);
                // Check if empty -> do a unregSister
                if( tags.Count == 0)
                {
                    return;
                }

                hub.Register(token, tags.ToArray());
            }
            catch (Exception e)
            {
                Log.Error(TAG, e.Message);
            }

        }
    }
}
