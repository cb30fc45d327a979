// Plain stand-in for the phone's services and SDK parts the app calls: animations, notification builders,
// Play services (answering available), Firebase messaging, the notification hub (a server that cannot be had:
// it keeps and prints registrations), MSAL's Android-only pieces and the expandable list.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;

namespace Android.Animation
{
    public class Animator
    {
        public long Duration { get; private set; }
        public bool IsRunning { get; private set; }
        public object Target { get; private set; }

        public event EventHandler AnimationEnd;

        public Animator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        public void SetTarget(object target) => Target = target;

        public void SetInterpolator(object interpolator)
        {
        }

        /// <summary>
        /// Start only marks the animator running and never raises AnimationEnd, unlike Android,
        /// which raises it when the animation completes; here only Cancel raises it.
        /// </summary>
        public virtual void Start() => IsRunning = true;

        public virtual void Cancel()
        {
            IsRunning = false;
            AnimationEnd?.Invoke(this, EventArgs.Empty);
        }
    }

    public class AnimatorSet : Animator
    {
        public List<Animator> Animators { get; } = new List<Animator>();

        /// <summary>
        /// Returns the set itself, unlike Android, whose Play returns a builder for ordering;
        /// starting the set does not start the animators it holds.
        /// </summary>
        public AnimatorSet Play(Animator animator)
        {
            Animators.Add(animator);
            return this;
        }

        public new AnimatorSet SetDuration(long duration)
        {
            base.SetDuration(duration);
            return this;
        }
    }

    public class Keyframe
    {
        public float Fraction { get; private set; }
        public object Value { get; private set; }

        public static Keyframe OfFloat(float fraction, float value) => new Keyframe { Fraction = fraction, Value = value };

        public static Keyframe OfInt(float fraction, int value) => new Keyframe { Fraction = fraction, Value = value };
    }

    public class PropertyValuesHolder
    {
        public string PropertyName { get; private set; }
        public Keyframe[] Keyframes { get; private set; }

        public static PropertyValuesHolder OfKeyframe(string propertyName, params Keyframe[] values) => new PropertyValuesHolder { PropertyName = propertyName, Keyframes = values };
    }

    public class ObjectAnimator : Animator
    {
        /// <summary>
        /// The property holders are dropped, so the animator changes nothing on its target, unlike
        /// Android.
        /// </summary>
        public static ObjectAnimator OfPropertyValuesHolder(object target, params PropertyValuesHolder[] values)
        {
            var animator = new ObjectAnimator();
            animator.SetTarget(target);
            return animator;
        }
    }

    public static class AnimatorInflater
    {
        /// <summary>
        /// Gives a blank animator whatever the resource id, unlike Android, which builds the
        /// animation the resource describes.
        /// </summary>
        public static Animator LoadAnimator(Context context, int id) => new Animator();
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2
    }

    public static class RingtoneManager
    {
        /// <summary>
        /// Gives the same URI for every ringtone type, whereas Android gives each type its own
        /// default sound.
        /// </summary>
        public static Uri GetDefaultUri(RingtoneType type) => new Uri("content://settings/system/notification_sound");
    }
}

namespace Android.Icu.Text
{
    public class CaseMap
    {
    }
}

namespace Android.App
{
    /// <summary>
    /// A part of the app that runs without a screen.
    /// </summary>
    public class Service : Context
    {
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Style : IDisposable
        {
            public void Dispose()
            {
            }
        }

        public class BigTextStyle : Style
        {
            public string Text { get; private set; }
            public string SummaryText { get; private set; }

            public BigTextStyle BigText(string text)
            {
                Text = text;
                return this;
            }

            public BigTextStyle SetSummaryText(string text)
            {
                SummaryText = text;
                return this;
            }
        }

        public class Builder : IDisposable
        {
            readonly Notification notification = new Notification();
            BigTextStyle style;

            public Builder(Context context)
            {
            }

            /// <summary>
            /// These four ignore their argument, where Android sets the icon, auto-cancel, sound
            /// and timestamp on the notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetSound(Uri sound) => this;
            public Builder SetShowWhen(bool show) => this;

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetStyle(Style style)
            {
                this.style = style as BigTextStyle;
                return this;
            }

            public Builder SetChannelId(string channelId)
            {
                notification.ChannelId = channelId;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            /// <summary>
            /// Puts the big text in place of the content text and fills a missing title from the
            /// summary text, unlike Android, which keeps these apart and shows the big text only
            /// when the notification is expanded.
            /// </summary>
            public Notification Build()
            {
                notification.Text = style?.Text ?? notification.Text;
                notification.Title ??= style?.SummaryText;
                return notification;
            }

            public void Dispose()
            {
            }
        }
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    /// <summary>
    /// Play services, which this phone has.
    /// </summary>
    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Always answers success and, below, never a resolvable error; GetErrorString gives
        /// SERVICE_MISSING for every non-zero code, where Android names each code.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode) => false;

        public string GetErrorString(int errorCode) => errorCode == ConnectionResult.Success ? "SUCCESS" : "SERVICE_MISSING";
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>
        /// This device's push token.
        /// </summary>
        public string Token { get; set; } = "device-token";
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token)
        {
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    /// <summary>
    /// A push message: its data and, when it has one, its notification.
    /// </summary>
    public class RemoteMessage
    {
        readonly Notification notification;

        public RemoteMessage(string from, IDictionary<string, string> data, Notification notification = null)
        {
            From = from;
            Data = data;
            this.notification = notification;
        }

        public string From { get; }
        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => notification;

        public class Notification
        {
            public string Body { get; set; }
            public string Tag { get; set; }
            public string Title { get; set; }
        }
    }
}

namespace WindowsAzure.Messaging
{
    /// <summary>
    /// Stand-in for the notification hub, a server that cannot be had: it keeps each device's registration
    /// and prints it.
    /// </summary>
    public class NotificationHub : IDisposable
    {
        public static Dictionary<string, string[]> Registrations { get; } = new Dictionary<string, string[]>();

        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
        }

        public void UnregisterAll(string token)
        {
            if (Registrations.Remove(token))
                Android.Phone.Current.Print($"[hub] {token} unregistered");
        }

        public void Register(string token, params string[] tags)
        {
            Registrations[token] = tags;
            Android.Phone.Current.Print($"[hub] {token} registered: {string.Join(", ", tags)}");
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.Identity.Client
{
    /// <summary>
    /// MSAL's Android activity that receives the sign-in redirect.
    /// </summary>
    public class BrowserTabActivity : Activity
    {
    }

    public static class AuthenticationContinuationHelper
    {
        /// <summary>
        /// Does nothing, so a sign-in waiting on this redirect result is not resumed, unlike MSAL.
        /// </summary>
        public static void SetAuthenticationContinuationEventArgs(int requestCode, Result resultCode, Intent data)
        {
        }
    }
}

namespace Android.Widget
{
    public abstract class BaseExpandableListAdapter
    {
        public abstract int GroupCount { get; }

        public abstract int GetChildrenCount(int groupPosition);

        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);

        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);

        /// <summary>
        /// Empty, unlike Android, where it makes the list view refresh its rows.
        /// </summary>
        public void NotifyDataSetChanged()
        {
        }
    }

    /// <summary>
    /// Groups and their children: the host looks at the expanded groups' rows and taps a child.
    /// </summary>
    public class ExpandableListView : ViewGroup
    {
        readonly HashSet<int> expanded = new HashSet<int>();

        public ExpandableListView(Context context) : base(context)
        {
        }

        public BaseExpandableListAdapter Adapter { get; private set; }

        public event EventHandler<ChildClickEventArgs> ChildClick;

        public void SetAdapter(BaseExpandableListAdapter adapter) => Adapter = adapter;

        public bool ExpandGroup(int groupPosition) => expanded.Add(groupPosition);

        public bool IsGroupExpanded(int groupPosition) => expanded.Contains(groupPosition);

        /// <summary>
        /// A tap on a group opens or closes it.
        /// </summary>
        public void ClickGroup(int groupPosition)
        {
            if (!expanded.Remove(groupPosition))
                expanded.Add(groupPosition);
        }

        public void ClickChild(int groupPosition, int childPosition) =>
            ChildClick?.Invoke(this, new ChildClickEventArgs(groupPosition, childPosition));

        public class ChildClickEventArgs : EventArgs
        {
            public ChildClickEventArgs(int groupPosition, int childPosition)
            {
                GroupPosition = groupPosition;
                ChildPosition = childPosition;
            }

            public int GroupPosition { get; }
            public int ChildPosition { get; }
            public bool Handled { get; set; }
        }
    }
}
