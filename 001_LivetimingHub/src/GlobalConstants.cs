using System;

namespace LivetimingHub
{
    /// <summary>
    /// Service endpoints and notification hub settings; every member returns a fixed value.
    /// </summary>
    public static class GlobalConstants
    {
        public static bool AppCenterLogging => false;

        /// <summary>
        /// Each read builds a new Uri instance, so compare by value, not by reference. The setting
        /// LTM_SERVICE_URI points both addresses at another service.
        /// </summary>
        public static Uri WebServiceUri => new(Environment.GetEnvironmentVariable("LTM_SERVICE_URI") ?? "https://api.results-service.example");
        
        public static Uri BlobServiceUri => new(Environment.GetEnvironmentVariable("LTM_SERVICE_URI") ?? "https://api.results-service.example/");

        public static string NotificationHubListenConnectionString => "Endpoint=sb://notifications.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY>";
        public static string NotificationHubName => "<NOTIFICATION_HUB_NAME>";
        public static string NotificationHubGoogleSenderId => "<GOOGLE_SENDER_ID>";
    }
}
