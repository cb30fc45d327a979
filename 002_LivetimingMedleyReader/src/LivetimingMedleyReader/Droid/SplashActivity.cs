/*
 * Launcher activity with the splash theme. It copies a "meet-item" extra from a notification
 * launch into Preferences and then starts MainActivity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using Xamarin.Essentials;
using Microsoft.Extensions.DependencyInjection;
using LivetimingHub;
using LivetimingHub.Models;
using LivetimingHub.ViewModels;

namespace LivetimingMedleyReader.Droid
{
    [Activity(Theme = "@style/Livetiming_Medley_Reader_Theme.Splash", MainLauncher = true, NoHistory = true)]
    [IntentFilter(new[] { "notification" }, Categories = new[] { "android.intent.category.DEFAULT" })]
    public class SplashActivity : AppCompatActivity
		{

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// A tapped notification delivers its data as intent extras. Preferences keeps the
			// value after this activity is gone, which NoHistory ensures once MainActivity starts.
			if (Intent?.Extras != null && Intent.Extras.ContainsKey("meet-item"))
			{
				Preferences.Set("meet-item", Intent.Extras.GetString("meet-item"));
			}

			using (var nextIntent = new Intent(Application.Context, typeof(MainActivity)))
			{
				StartActivity(nextIntent);
			}
	    }

        // The empty body ignores Back while the splash is shown.
        public override void OnBackPressed()
        {
            // Disables back BTN
        }
    }
}
