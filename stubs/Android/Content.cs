// Plain stand-in for Android.Content, Android.Content.PM, Android.Content.Res and Android.Util.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    /// <summary>
    /// What the app runs in: the application or one of its activities.
    /// </summary>
    public class Context
    {
        public const string NotificationService = "notification";
        public const string PowerService = "power";

        public virtual Context ApplicationContext => Application.Context ?? this;
        public Resources Resources { get; } = new Resources();
        public string PackageName => AppResources.Manifest("package");
        public PackageManager PackageManager { get; } = new PackageManager();

        public object GetSystemService(string name) => name switch
        {
            NotificationService => NotificationManager.Instance,
            PowerService => new PowerManager(),
            _ => null,
        };

        /// <summary>
        /// Starts the activity the intent names, on the phone that runs the app.
        /// </summary>
        public virtual void StartActivity(Intent intent) => Phone.Current.StartActivity(intent);
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000,
        NewTask = 0x10000000
    }

    public class Intent : IDisposable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        /// <summary>
        /// The context is ignored here; Android's Intent uses it to name the component within the
        /// app's package.
        /// </summary>
        public Intent(Context context, Type type) => ActivityType = type;

        public Type ActivityType { get; }
        public Bundle Extras { get; private set; }
        public ActivityFlags Flags { get; private set; }

        public Intent PutExtra(string name, string value)
        {
            Extras ??= new Bundle();
            Extras.PutString(name, value);
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        /// <summary>
        /// Does nothing here, unlike the .NET Android binding, where disposing an Intent releases
        /// the Java object behind it.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public class PackageInfo
    {
        public int VersionCode { get; set; }
        public string VersionName { get; set; }
    }

    public class PackageManager
    {
        /// <summary>
        /// Both arguments are ignored here; Android looks up the named package and throws for an
        /// unknown one.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) =>
            new PackageInfo { VersionCode = int.Parse(AppResources.Manifest("versionCode")), VersionName = AppResources.Manifest("versionName") };
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2
    }

    public class Configuration
    {
        public int ScreenWidthDp { get; set; } = 411;
        public int ScreenHeightDp { get; set; } = 731;
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    public class Resources
    {
        public Configuration Configuration { get; } = new Configuration();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public string[] GetStringArray(int id) => AppResources.StringArray(id);

        public string GetString(int id) => AppResources.String(id);
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public float Density { get; set; } = 2.625f;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
    }

    /// <summary>
    /// The phone's log, written to standard error.
    /// </summary>
    public static class Log
    {
        public static int Debug(string tag, string message) => Write("D", tag, message);
        public static int Verbose(string tag, string message) => Write("V", tag, message);
        public static int Error(string tag, string message) => Write("E", tag, message);

        static int Write(string level, string tag, string message)
        {
            Console.Error.WriteLine($"{level}/{tag}: {message}");
            // Gives 0 here; Android's log calls give the number of bytes written.
            return 0;
        }
    }
}
