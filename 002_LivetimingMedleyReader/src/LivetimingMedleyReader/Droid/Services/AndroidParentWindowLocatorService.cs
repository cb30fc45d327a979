using SwimLaneLive.Client.Features.LogOn;
using Xamarin.Essentials;

namespace LivetimingMedleyReader.Droid.Services
{
    /// <summary>
    /// Hands MSAL the activity on screen as the parent of its sign-in window.
    /// </summary>
    public class AndroidParentWindowLocatorService : IParentWindowLocatorService
    {
        public object GetCurrentParentWindow() => Platform.CurrentActivity;
    }
}
