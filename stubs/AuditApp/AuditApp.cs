// Stand-in for AuditApp, a private library that cannot be had: the app-rating prompt, printed by the phone
// once the app has been used often and long enough, and the check whether the app runs on a real phone
// (it answers yes, so the app's licence checks stay in force).
using System;

namespace AuditApp.Android
{
    /// <summary>
    /// When to ask the user to rate the app.
    /// </summary>
    public class AndroidPlaystoreAudit
    {
        readonly DateTime firstUse = DateTime.UtcNow;
        int uses;
        bool prompted;

        public static AndroidPlaystoreAudit Instance { get; } = new AndroidPlaystoreAudit();

        public TimeSpan TimeUntilPrompt { get; set; }
        public int UsesUntilPrompt { get; set; }
        public string RemindLaterButtonText { get; set; }
        public TimeSpan RemindLaterTimeToWait { get; set; }

        /// <summary>
        /// Counts a use, and asks for a rating when both the uses and the time have been reached.
        /// </summary>
        public void Run(global::Android.App.Activity activity)
        {
            uses++;
            if (!prompted && uses >= UsesUntilPrompt && DateTime.UtcNow - firstUse >= TimeUntilPrompt)
            {
                prompted = true;
                global::Android.Phone.Current.Print($"[rate the app? {RemindLaterButtonText}]");
            }
        }
    }
}

namespace AuditApp.Services
{
    public class EnvironmentService
    {
        /// <summary>
        /// True on a phone, not in an emulator.
        /// </summary>
        public bool IsRunningInRealWorld() => true;
    }
}
