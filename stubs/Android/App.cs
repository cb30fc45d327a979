// Plain stand-in for Android.App and AndroidX.AppCompat.App: activities with Android's lifecycle, driven by
// the Phone; their attributes; notifications, which are printed.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataHost { get; set; }
        public string DataScheme { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    /// <summary>
    /// A screen of the app. The Phone calls its lifecycle in Android's order.
    /// </summary>
    public class Activity : Context
    {
        View contentView;

        public Intent Intent { get; internal set; }
        public Window Window { get; } = new Window();
        public MenuInflater MenuInflater => new MenuInflater(this);
        public IMenu OptionsMenu { get; internal set; }
        public bool IsFinishing { get; private set; }
        public View ContentView => contentView;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        public virtual void OnPostCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed() => Finish();

        public void SetContentView(int layoutResID) => contentView = LayoutInflater.From(this).Inflate(layoutResID, null);

        public T FindViewById<T>(int id) where T : View => contentView?.FindViewById<T>(id);

        public void Finish()
        {
            IsFinishing = true;
            Phone.Current.Finish(this);
        }

        public void Recreate() => Phone.Current.Recreate(this);

        // The Phone's entry points into the protected lifecycle.
        internal void PerformCreate(Bundle state)
        {
            // Android calls OnResume after OnPostCreate and builds the options menu later. Here
            // the menu is built during create, and OnResume is left to PerformResume.
            OnCreate(state);
            OnStart();
            OnPostCreate(state);
            // Both post-create overloads are called, the second with a null PersistableBundle.
            // Android calls the PersistableBundle overload only for activities that persist across
            // reboots.
            OnPostCreate(state, null);
            CreateOptionsMenu();
            OnRestored();
        }

        /// <summary>
        /// Builds the options menu anew, as Android does when the screen's fragments change.
        /// </summary>
        internal virtual void CreateOptionsMenu()
        {
            OptionsMenu = new Menu();
            OnCreateOptionsMenu(OptionsMenu);
        }

        internal virtual void OnRestored()
        {
        }

        internal virtual void PerformResume() => OnResume();
        internal virtual void PerformPause() => OnPause();

        internal void PerformDestroy()
        {
            OnStop();
            OnDestroy();
        }

        internal Bundle PerformSaveInstanceState()
        {
            var state = new Bundle();
            OnSaveInstanceState(state);
            return state;
        }
    }

    public class Dialog
    {
        public Window Window { get; } = new Window();
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4
    }

    public class NotificationChannel : IDisposable
    {
        /// <summary>
        /// Importance is dropped; Android stores it on the channel.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }

        public void Dispose()
        {
        }
    }

    public class Notification
    {
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public PendingIntent ContentIntent { get; set; }
    }

    /// <summary>
    /// Shows notifications by printing them.
    /// </summary>
    public class NotificationManager
    {
        internal static NotificationManager Instance { get; } = new NotificationManager();

        public List<NotificationChannel> Channels { get; } = new List<NotificationChannel>();

        public static NotificationManager FromContext(Context context) => Instance;

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // The old channel is replaced outright. On Android, creating a channel whose id
            // already exists only updates its name and description.
            Channels.RemoveAll(x => x.Id == channel.Id);
            Channels.Add(channel);
        }

        public void Notify(int id, Notification notification) => Notify(null, id, notification);

        /// <summary>
        /// Only prints. Android posts the notification, and from Android O it needs an existing
        /// channel.
        /// </summary>
        public void Notify(string tag, int id, Notification notification) =>
            Phone.Current.Print($"[notification {id}{(tag == null ? "" : " " + tag)}] {notification.Title}: {notification.Text}");
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        UpdateCurrent = 0x8000000
    }

    public class PendingIntent
    {
        public Intent Intent { get; private set; }

        /// <summary>
        /// requestCode and flags are ignored, and each call gives a new object. On Android, a
        /// matching intent with UpdateCurrent reuses the existing PendingIntent.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }
}

namespace AndroidX.AppCompat.App
{
    public class ActionBar
    {
        public string Title { get; set; }

        /// <summary>
        /// These display options are ignored in this stub.
        /// </summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
        }

        public void SetDisplayShowTitleEnabled(bool showTitle)
        {
        }

        public void SetHomeButtonEnabled(bool enabled)
        {
        }
    }

    public static class AppCompatDelegate
    {
        public const int ModeNightFollowSystem = -1;
        public const int ModeNightAuto = 0;
        public const int ModeNightNo = 1;
        public const int ModeNightYes = 2;

        /// <summary>
        /// Only stored here. Android's setter also recreates started activities so the new mode is
        /// applied.
        /// </summary>
        public static int DefaultNightMode { get; set; } = ModeNightFollowSystem;
    }

    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        /// <summary>
        /// The toolbar is ignored. A fresh ActionBar is made on each call, and its Title reaches no
        /// view.
        /// </summary>
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => SupportActionBar = new ActionBar();
    }

    public class AlertDialog : Android.App.Dialog
    {
        internal string Title { get; set; }
        internal string[] Items { get; set; }
        internal int CheckedItem { get; set; }
        internal EventHandler<Android.Content.DialogClickEventArgs> ItemClick { get; set; }
        internal List<(string Text, EventHandler<Android.Content.DialogClickEventArgs> Handler)> Buttons { get; } = new List<(string, EventHandler<Android.Content.DialogClickEventArgs>)>();

        public override string ToString() =>
            $"{Title}" + (Items == null ? "" : ": " + string.Join(", ", Items.Select((x, i) => $"{i} {x}" + (i == CheckedItem ? " (chosen)" : ""))))
            + string.Concat(Buttons.Select((x, i) => $" [button {-i - 1}: {x.Text}]"));

        /// <summary>
        /// Shows the dialog on the phone; the host answers it with item or tap.
        /// </summary>
        public void Show() => Android.Phone.Current.ShowDialog(this);

        public void Dismiss() => Android.Phone.Current.DismissDialog(this);

        /// <summary>
        /// The host's choice of an item or a button.
        /// </summary>
        public void Choose(int which)
        {
            // A button tap does not dismiss the dialog here. On Android the buttons dismiss the
            // dialog after their handler runs.
            if (which >= 0)
            {
                CheckedItem = which;
                ItemClick?.Invoke(this, new Android.Content.DialogClickEventArgs(which));
            }
            else
                Buttons[-which - 1].Handler?.Invoke(this, new Android.Content.DialogClickEventArgs(which));
        }

        public class Builder : IDisposable
        {
            readonly Context context;
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context) => this.context = context;

            public Builder SetTitle(string title)
            {
                dialog.Title = title;
                return this;
            }

            public Builder SetTitle(int titleId) => SetTitle(context.Resources.GetString(titleId));

            public Builder SetMessage(string message)
            {
                // Android shows the message apart from the title. Here it is joined onto the
                // title, after a colon when a title is set.
                dialog.Title = (dialog.Title == null ? "" : dialog.Title + ": ") + message;
                return this;
            }

            public Builder SetSingleChoiceItems(int itemsId, int checkedItem, EventHandler<Android.Content.DialogClickEventArgs> handler)
            {
                dialog.Items = context.Resources.GetStringArray(itemsId);
                dialog.CheckedItem = checkedItem;
                dialog.ItemClick = handler;
                return this;
            }

            Builder Button(string text, EventHandler<Android.Content.DialogClickEventArgs> handler)
            {
                dialog.Buttons.Add((text, handler));
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<Android.Content.DialogClickEventArgs> handler) => Button(text, handler);
            public Builder SetNegativeButton(string text, EventHandler<Android.Content.DialogClickEventArgs> handler) => Button(text, handler);
            public Builder SetNeutralButton(string text, EventHandler<Android.Content.DialogClickEventArgs> handler) => Button(text, handler);

            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }

            public void Dispose()
            {
            }
        }
    }
}

namespace Android.Content
{
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) => Which = which;

        public int Which { get; }
    }
}
