// Stand-in for Xamarin.Essentials (Preferences, Connectivity, MainThread, FileSystem): the phone's side of
// these APIs, played by the host program. The served package only throws on net10.0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        static string appDataDirectory = Environment.GetEnvironmentVariable("LTM_APPDATA") ?? Path.Combine(Path.GetTempPath(), "LivetimingMedleyReader");

        /// <summary>
        /// The host sets the app's folders; by default they lie under LTM_APPDATA or the temp folder. As on
        /// the phone, the folder exists.
        /// </summary>
        public static string AppDataDirectory
        {
            get => Directory.CreateDirectory(appDataDirectory).FullName;
            set => appDataDirectory = value;
        }

        public static string CacheDirectory { get; set; } = Path.Combine(AppDataDirectory, "cache");
    }

    /// <summary>
    /// Preferences kept in a JSON file under FileSystem.AppDataDirectory.
    /// </summary>
    public static class Preferences
    {
        static readonly object gate = new object();

        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");

        static Dictionary<string, JsonElement> values;
        static string valuesPath;

        static Dictionary<string, JsonElement> Load()
        {
            if (valuesPath != FilePath)
            {
                valuesPath = FilePath;
                values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
            }
            return values;
        }

        static T Read<T>(string key, T defaultValue)
        {
            lock (gate)
                return Load().TryGetValue(key, out var value) ? value.Deserialize<T>() : defaultValue;
        }

        static void Write<T>(string key, T value)
        {
            lock (gate)
            {
                var all = Load();
                all[key] = JsonSerializer.SerializeToElement(value);
                Directory.CreateDirectory(FileSystem.AppDataDirectory);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
            }
        }

        public static string Get(string key, string defaultValue) => Read(key, defaultValue);
        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue);
        public static int Get(string key, int defaultValue) => Read(key, defaultValue);
        public static void Set(string key, string value) => Write(key, value);
        public static void Set(string key, bool value) => Write(key, value);
        public static void Set(string key, int value) => Write(key, value);
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

        public NetworkAccess NetworkAccess { get; }
    }

    /// <summary>
    /// Answers from the host's network state; the host changes it with SetNetworkAccess, which raises the event.
    /// </summary>
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public static void SetNetworkAccess(NetworkAccess access)
        {
            if (NetworkAccess == access)
                return;
            NetworkAccess = access;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }

    /// <summary>
    /// Posts to the host's UI thread: the SynchronizationContext the host hands in, or runs at once without one.
    /// </summary>
    public static class MainThread
    {
        public static SynchronizationContext UiContext { get; set; }

        public static bool IsMainThread => UiContext == null || SynchronizationContext.Current == UiContext;

        /// <summary>
        /// Runs the action on the host's UI thread; the task ends when it has run.
        /// </summary>
        public static System.Threading.Tasks.Task InvokeOnMainThreadAsync(Action action)
        {
            if (IsMainThread)
            {
                action();
                return System.Threading.Tasks.Task.CompletedTask;
            }
            var done = new System.Threading.Tasks.TaskCompletionSource<bool>();
            UiContext.Post(_ =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            }, null);
            return done.Task;
        }

        /// <summary>
        /// Starts the function on the host's UI thread; the task ends when the function's task has.
        /// </summary>
        public static async System.Threading.Tasks.Task InvokeOnMainThreadAsync(Func<System.Threading.Tasks.Task> funcTask)
        {
            System.Threading.Tasks.Task task = null;
            await InvokeOnMainThreadAsync(() => { task = funcTask(); });
            await task;
        }

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (UiContext == null)
                action();
            else
                UiContext.Post(_ => action(), null);
        }
    }
}
