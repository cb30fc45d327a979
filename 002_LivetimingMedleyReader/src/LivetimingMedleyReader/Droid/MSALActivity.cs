/*
 * Hooks MSAL's browser-tab activity to the sign-in redirect: a browsable VIEW intent with host
 * "auth" and the scheme from MsalPublicClient.RedirectUriForIntentFilter returns here after
 * browser login.
 */
using Android.App;
using Android.Content;
using Microsoft.Identity.Client;
using Xamarin.Essentials;

namespace LivetimingMedleyReader.Droid
{
    [Activity]
[IntentFilter(new[] { Intent.ActionView },
            Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault },
            DataHost = "auth",
            DataScheme = MsalPublicClient.RedirectUriForIntentFilter)]
                public class MsalActivity : BrowserTabActivity
    {
    }
}
