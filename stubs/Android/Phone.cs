// Part of the Android stand-in: the phone that runs the app, played by the host program. It keeps the
// activity stack and the UI thread's message queue: lifecycle changes, MainThread posts and the app's
// background results all run when the host pumps the queue, one after the other, on the host's thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;

namespace Android
{
    public class Phone
    {
        readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        readonly List<Activity> activities = new List<Activity>();

        public static Phone Current { get; set; } = new Phone();

        public Phone() => UiContext = new QueueContext(this);

        /// <summary>
        /// The UI thread's context: work posted to it runs when the host pumps.
        /// </summary>
        public SynchronizationContext UiContext { get; }

        /// <summary>
        /// Where the phone shows what a person would see outside the app's views: notifications, dialogs.
        /// </summary>
        public Action<string> Output { get; set; } = Console.WriteLine;

        public Activity TopActivity => activities.LastOrDefault();

        public AndroidX.AppCompat.App.AlertDialog Dialog { get; private set; }

        public void Post(Action action) => queue.Enqueue(action);

        /// <summary>
        /// Runs the queued work, and what it queues in turn, until the queue is empty.
        /// </summary>
        public void Pump()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(UiContext);
            try
            {
                while (queue.TryDequeue(out var action))
                    action();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// Pumps for a while, as time passes on the phone.
        /// </summary>
        public void Pump(TimeSpan time)
        {
            var until = DateTime.UtcNow + time;
            do
            {
                Pump();
                Thread.Sleep(10);
            }
            while (DateTime.UtcNow < until);
            Pump();
        }

        /// <summary>
        /// Pumps until the condition holds or the time is up; answers whether it holds.
        /// </summary>
        public bool PumpUntil(Func<bool> condition, TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            while (true)
            {
                Pump();
                if (condition())
                    return true;
                if (DateTime.UtcNow > until)
                    return false;
                Thread.Sleep(10);
            }
        }

        public void Print(string text) => Output(text);

        /// <summary>
        /// Starts an activity after the current work, as Android does: the one on top pauses, the new one is
        /// created and resumed, and one marked NoHistory leaves the stack.
        /// </summary>
        public void StartActivity(Intent intent) => Post(() =>
        {
            var previous = TopActivity;
            previous?.PerformPause();
            var activity = (Activity)Activator.CreateInstance(intent.ActivityType);
            activity.Intent = intent;
            activities.Add(activity);
            activity.PerformCreate(null);
            activity.PerformResume();
            if (previous != null && previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                Destroy(previous);
        });

        public void Finish(Activity activity) => Post(() =>
        {
            if (!activities.Contains(activity))
                return;
            var wasTop = activity == TopActivity;
            if (wasTop)
                activity.PerformPause();
            Destroy(activity);
            if (wasTop)
                TopActivity?.PerformResume();
        });

        /// <summary>
        /// Destroys the activity and creates it anew with its saved state, as a theme change does.
        /// </summary>
        public void Recreate(Activity activity) => Post(() =>
        {
            var index = activities.IndexOf(activity);
            if (index < 0)
                return;
            activity.PerformPause();
            var state = activity.PerformSaveInstanceState();
            Dialog = null;
            activity.PerformDestroy();
            var created = (Activity)Activator.CreateInstance(activity.GetType());
            created.Intent = activity.Intent;
            activities[index] = created;
            created.PerformCreate(state);
            created.PerformResume();
        });

        /// <summary>
        /// An activity's end closes the dialog over it.
        /// </summary>
        void Destroy(Activity activity)
        {
            Dialog = null;
            activity.PerformDestroy();
            activities.Remove(activity);
        }

        /// <summary>
        /// The back button: an open alert dialog closes first, then a cancelable dialog fragment, else the
        /// activity on top handles it.
        /// </summary>
        public void Back() => Post(() =>
        {
            if (Dialog != null)
            {
                Dialog = null;
                return;
            }
            if (TopActivity is AndroidX.Fragment.App.FragmentActivity activity
                && activity.SupportFragmentManager.Fragments.LastOrDefault(x => x is AndroidX.Fragment.App.DialogFragment) is AndroidX.Fragment.App.DialogFragment dialog)
            {
                if (dialog.Cancelable)
                    dialog.Dismiss();
                return;
            }
            TopActivity?.OnBackPressed();
        });

        public void ShowDialog(AndroidX.AppCompat.App.AlertDialog dialog) => Dialog = dialog;

        public void DismissDialog(AndroidX.AppCompat.App.AlertDialog dialog)
        {
            if (Dialog == dialog)
                Dialog = null;
        }

        class QueueContext : SynchronizationContext
        {
            readonly Phone phone;

            public QueueContext(Phone phone) => this.phone = phone;

            public override void Post(SendOrPostCallback d, object state) => phone.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => d(state);
        }
    }
}
