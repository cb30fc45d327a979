using Xamarin.Essentials;

namespace LivetimingHub.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class AndroidSettings
    {
        const string ThemeSelectionKey = "theme_selection";
        /// <summary>
        /// -1 is what the getter returns while no theme has been stored. A stored value replaces
        /// it.
        /// </summary>
        const int ThemeSelectionDefault = -1;

        const string AndroidPurchaseTokenKey = "android purchase token";

        /// <summary>
        /// Gets or sets the theme selection.
        /// </summary>
        /// <value>The theme selection.</value>
        public static int ThemeSelection
        {
            // Xamarin.Essentials Preferences keeps this in the app's shared preferences on the
            // device.
            get => Preferences.Get(ThemeSelectionKey, ThemeSelectionDefault);
            set => Preferences.Set(ThemeSelectionKey, value);
        }

        /// <summary>
        /// Gets or sets the android purchase token.
        /// </summary>
        /// <value>The android purchase token.</value>
        public static string AndroidPurchaseToken
        {
            // An empty string comes back while no purchase token has been saved.
            get => Preferences.Get(AndroidPurchaseTokenKey, string.Empty);
            set => Preferences.Set(AndroidPurchaseTokenKey, value);
        }
    }
}
