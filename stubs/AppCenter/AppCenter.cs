// Stand-in for Microsoft.AppCenter (AppCenter, Analytics, Crashes), which is not served: events and errors
// are written to the standard error log instead of being sent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services) =>
            Console.Error.WriteLine($"AppCenter: started {string.Join(", ", services.Select(x => x.Name))}");

        internal static string Format(IDictionary<string, string> properties) =>
            properties == null ? string.Empty : string.Join(", ", properties.Select(x => $"{x.Key}={x.Value}"));
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Console.Error.WriteLine($"Analytics: {name} {AppCenter.Format(properties)}");
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            Console.Error.WriteLine($"Crashes: {exception?.GetType().Name}: {exception?.Message} {AppCenter.Format(properties)}");
    }
}
