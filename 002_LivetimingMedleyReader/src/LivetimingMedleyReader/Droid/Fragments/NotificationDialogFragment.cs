using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Navigation;
using LivetimingHub.Helpers;
using Fragment = AndroidX.Fragment.App.DialogFragment;

namespace LivetimingMedleyReader.Droid.Fragments
{
    /// <summary>
    /// Asked once at the first start: push notifications for the meet's events and for favourite swimmers,
    /// the two settings the drawer toggles. The choice is kept and the device registered anew.
    /// </summary>
    public class NotificationDialogFragment : Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) =>
            inflater.Inflate(Resource.Layout.dialog_notifications, container, false);

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            var events = view.FindViewById<CheckBox>(Resource.Id.notification_events);
            var favorites = view.FindViewById<CheckBox>(Resource.Id.notification_favorites);
            events.Checked = LTMSettings.PushNotificationCurrentMeetEvents;
            favorites.Checked = LTMSettings.PushNotificationFavoriteSwimmer;
            view.FindViewById<Button>(Resource.Id.notification_ok).Click += (s, e) =>
            {
                LTMSettings.PushNotificationCurrentMeetEvents = events.Checked;
                LTMSettings.PushNotificationFavoriteSwimmer = favorites.Checked;
                // The drawer's two items show the settings as now chosen.
                var drawer = Activity.FindViewById<NavigationView>(Resource.Id.left_navigation_view)?.Menu;
                drawer?.FindItem(Resource.Id.action_bar_notification_my_events)?.SetChecked(events.Checked).SetIcon(events.Checked ? Resource.Drawable.checkmark_32 : Resource.Drawable.checkmark_32_transparent);
                drawer?.FindItem(Resource.Id.action_bar_notification_favorite)?.SetChecked(favorites.Checked).SetIcon(favorites.Checked ? Resource.Drawable.checkmark_32 : Resource.Drawable.checkmark_32_transparent);
                Task.Run(() => new LTMFirebaseIIDService().SendRegistrationToServer(""));
                Dismiss();
            };
        }
    }
}
