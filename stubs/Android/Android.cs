// Plain stand-in for the phone and its Android SDK bindings (Android.App, Android.Content, Android.OS,
// Android.Runtime, Android.BillingClient.Api): only the types and members the app's code calls.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    /// <summary>
    /// The running app. The host creates it once and calls OnCreate before any activity, OnTerminate at the end.
    /// </summary>
    public class Application : Context
    {
        public Application(IntPtr handle, JniHandleOwnership transfer) => Context = this;

        public static Context Context { get; private set; }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }
    }

}

namespace Android.OS
{
    /// <summary>
    /// Saved state and arguments: values by key.
    /// </summary>
    public class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutString(string key, string value) => values[key] = value;

        public string GetString(string key) => values.TryGetValue(key, out var value) ? value as string : null;

        public void PutBoolean(string key, bool value) => values[key] = value;

        public bool GetBoolean(string key) => values.TryGetValue(key, out var value) && value is true;

        public bool ContainsKey(string key) => values.ContainsKey(key);

        internal void Put(string key, object value) => values[key] = value;

        internal object Get(string key) => values.TryGetValue(key, out var value) ? value : null;
    }

    public class PersistableBundle : Bundle
    {
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Q = 29
    }

    public class PowerManager
    {
    }
}

namespace Android.BillingClient.Api
{
    public enum BillingResponseCode
    {
        ServiceTimeout = -3,
        FeatureNotSupported = -2,
        ServiceDisconnected = -1,
        Ok = 0,
        UserCancelled = 1,
        ServiceUnavailable = 2,
        BillingUnavailable = 3,
        ItemUnavailable = 4,
        DeveloperError = 5,
        Error = 6,
        ItemAlreadyOwned = 7,
        ItemNotOwned = 8
    }

    /// <summary>
    /// A product the store sells.
    /// </summary>
    public class SkuDetails
    {
        public string Sku { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Price { get; set; }
    }

    /// <summary>
    /// A product the user has bought.
    /// </summary>
    public class Purchase
    {
        public IList<string> Skus { get; set; } = new List<string>();
        public string PurchaseToken { get; set; }
    }
}
