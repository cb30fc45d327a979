using System;
using System.Reactive.Linq;

using Android.App;
using Android.Runtime;

using Akavache;
using AuditApp.Android;

using LivetimingMedleyReader;

using Plugin.InAppBilling;

using SwimLaneLive;

using Xamarin.Essentials;


namespace LivetimingMedleyReader.Droid
{
#if DEBUG
    [Application(Debuggable = true)]
#else
    [Application(Debuggable = false)]
#endif
    public class MainApplication : Application
    {
        private readonly bool fake = false;

        public MainApplication(IntPtr handle, JniHandleOwnership transer)
          : base(handle, transer)
        {
            if (fake)
            {
                var reg = new Akavache.Sqlite3.Registrations();
                string sql = typeof(Akavache.Sqlite3.SqlRawPersistentBlobCache).FullName;
                string seql = typeof(Akavache.Sqlite3.SQLiteEncryptedBlobCache).FullName;
            }

            StartUp.Init();
        }

        public override void OnCreate()
        {
            base.OnCreate();
            Akavache.Sqlite3.Registrations.Start("LivetimingMedleyReader", SQLitePCL.Batteries_V2.Init);
            BlobCache.ApplicationName = "LivetimingMedleyReader";
            BlobCache.EnsureInitialized();
            BlobCache.ForcedDateTimeKind = DateTimeKind.Local;

            try
            {
                // A cache without a version counts as another version's; the version is stored once
                // the cache is emptied, so the emptying never takes it.
                BlobCache.LocalMachine.GetObject<string>("version").Catch(Observable.Return<string>(null)).Subscribe(version =>
                {
                    if (string.IsNullOrEmpty(version) || version != "6.1.0")
                    {
                        BlobCache.LocalMachine.InvalidateAll().Subscribe(_ => BlobCache.LocalMachine.InsertObject("version", "6.1.0"));
                    }
                });

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            AndroidPlaystoreAudit.Instance.TimeUntilPrompt = new TimeSpan(days: 30, 0, 0, 0);
            AndroidPlaystoreAudit.Instance.UsesUntilPrompt = 10;
            AndroidPlaystoreAudit.Instance.RemindLaterButtonText = "Remind me later";
            AndroidPlaystoreAudit.Instance.RemindLaterTimeToWait = new TimeSpan(hours: 24, 0, 0);
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            BlobCache.Shutdown().Wait();
        }
    }
}
