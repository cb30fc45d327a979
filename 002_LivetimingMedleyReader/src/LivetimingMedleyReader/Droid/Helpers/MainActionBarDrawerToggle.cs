using Android.App;
using AndroidX.AppCompat.App;
using AndroidX.DrawerLayout.Widget;

namespace LivetimingMedleyReader.Droid.Helpers
{
    /// <summary>
    /// The toolbar's home button that opens and closes the main activity's drawer.
    /// </summary>
    public class MainActionBarDrawerToggle : ActionBarDrawerToggle
    {
        public MainActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
            : base(activity, drawerLayout, openDrawerContentDescRes, closeDrawerContentDescRes)
        {
        }
    }
}
