// Stand-in for AuditApp, a private library that cannot be had: the app-rating prompt's settings.
using System;

namespace AuditApp.Android
{
    /// <summary>
    /// When to ask the user to rate the app.
    /// </summary>
    public class AndroidPlaystoreAudit
    {
        public static AndroidPlaystoreAudit Instance { get; } = new AndroidPlaystoreAudit();

        public TimeSpan TimeUntilPrompt { get; set; }
        public int UsesUntilPrompt { get; set; }
        public string RemindLaterButtonText { get; set; }
        public TimeSpan RemindLaterTimeToWait { get; set; }
    }
}
