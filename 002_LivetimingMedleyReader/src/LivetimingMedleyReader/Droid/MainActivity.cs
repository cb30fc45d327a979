/*
 * Runs the app's main screen. It restores the last chosen meet from preferences, sets up the
 * toolbar, drawer and connectivity banner, and swaps content fragments in a single container when
 * the user picks a bottom-bar tab or a drawer entry. Most navigation, option-menu and
 * collection-change handlers check the licence first; when it is missing they start the Play
 * billing flow instead of acting. The IsLicensed property is where this class changes licence
 * state, and it pushes each change to the meet-list and meet-information view models. Event
 * handlers are attached in OnResume and detached in OnPause, and OnDestroy also disposes the
 * connectivity subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Gms.Common;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.CardView.Widget;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Fragment.App;
using AuditApp.Services;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Helpers;
using GalaSoft.MvvmLight.Views;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Navigation;
using LivetimingHub;
using LivetimingHub.Helpers;
using LivetimingHub.Messages;
using LivetimingHub.Models;
using LivetimingHub.ViewModels;
using LivetimingMedleyReader.Droid.Fragments;
using LivetimingMedleyReader.Droid.Helpers;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Microsoft.Identity.Client;
using Plugin.InAppBilling;
using SwimLaneLive.Client.Features.Favorites;
using SwimLaneLive.Client.Features.LogOn;
using Xamarin.Essentials;

namespace LivetimingMedleyReader.Droid
{
    /// <summary>
    /// Orientation and screen-size changes are declared as handled, so rotating the device does not
    /// recreate the activity; Android calls OnConfigurationChanged instead, which forwards the
    /// change to the drawer toggle. A non-null savedInstanceState in OnCreate therefore comes from
    /// other recreations, such as the Recreate call after a theme change.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/Livetiming_Medley_Reader_Theme.NoActionBar", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : AppCompatActivity
    {
        /// <summary>
        /// Id of the notification channel registered in CreateNotificationChannel, where it is also
        /// used as the channel's name. It is internal, so other classes in this assembly can refer
        /// to the same channel.
        /// </summary>
        internal const string CHANNEL_ID = "primary_channel";

        /// <summary>
        /// Field initializers run when the activity object is constructed, before OnCreate, so
        /// StartUp.ServiceProvider must already be built by then; a missing registration leaves
        /// this null and the first Logger call throws.
        /// </summary>
        private ILogger<MainActivity> Logger = (ILogger<MainActivity>)StartUp.ServiceProvider.GetService(typeof(ILogger<MainActivity>));

        /// <summary>
        /// Meet-list view model, resolved once per activity instance; its MeetObjectList is watched
        /// so the licence flag can be copied into each MeetItem.
        /// </summary>
        private IMeetListViewModel VmMeet = (IMeetListViewModel)StartUp.ServiceProvider.GetService(typeof(IMeetListViewModel));

        /// <summary>
        /// Meet-events view model; a change to its Sessions collection while unlicensed starts the
        /// purchase flow.
        /// </summary>
        private IMeetEventsViewModel VmMeetEvents = (IMeetEventsViewModel)StartUp.ServiceProvider.GetService(typeof(IMeetEventsViewModel));

        /// <summary>
        /// Expression-bodied, so each access asks ServicesConfiguration.ServiceProvider again
        /// instead of caching. Note that this uses a different provider from the
        /// StartUp.ServiceProvider used by the fields above.
        /// </summary>
        private static IMeetInformationViewModel MeetInformationViewModel => (IMeetInformationViewModel)ServicesConfiguration.ServiceProvider.GetService(typeof(IMeetInformationViewModel));

        private static readonly string TAG = typeof(MainActivity).Name;

        /// <summary>
        /// Created in OnCreate only when the layout has a drawer, so it can stay null; this is why
        /// OnPostCreate, OnConfigurationChanged and OnOptionsItemSelected call it with ?.
        /// </summary>
        private MainActionBarDrawerToggle _mainActivityToggle;
        /// <summary>
        /// Set just before CloseOpenFragmentsExceptMain selects the home tab in code. The
        /// ItemSelected callback that follows then clears it and returns without running the home
        /// navigation a second time.
        /// </summary>
        private bool _bottomMenuProgrammaticallySelected;
        /// <summary>
        /// Backing field for IsLicensed. It starts false, so the first assignment of true counts as
        /// a change and is forwarded.
        /// </summary>
        private bool _isLicensed;
        /// <summary>
        /// Tracks whether KeepScreenOn is set on the window. Only the live tab sets it; the other
        /// tabs and the documents entry clear it. The flag avoids repeated add or clear calls.
        /// </summary>
        private bool _screenForcedOn;
        /// <summary>
        /// True when the inflated layout contains the detail_master view, meaning master and detail
        /// panes sit side by side. It decides whether a master fragment tag is passed to
        /// ResurfaceFragment.
        /// </summary>
        private bool _twoPanes;
        /// <summary>
        /// Raised while CloseOpenFragmentsExceptMain pops the back stack, so OnBackPressed ignores
        /// presses that arrive during that work.
        /// </summary>
        private bool _isCloseOpenFragmentsExceptMain;
        /// <summary>
        /// Kept so OnDestroy can dispose it, which detaches the handler from the static
        /// Connectivity.ConnectivityChanged event.
        /// </summary>
        private IDisposable _connectivitySubscription;

        /// <summary>
        /// Activity-level licence flag. Its setter is the single point in this class that forwards
        /// licence changes to the view models.
        /// </summary>
        private bool IsLicensed
        {
            get => _isLicensed;
            set
            {
                Logger.LogDebug($"[{Thread.CurrentThread.ManagedThreadId}] Setting IsLicensed {_isLicensed} {value}");
                // Only a real change is forwarded; assigning the same value again only logs. For
                // example, setting true twice in a row causes one SetLicense(true) call.
                if (_isLicensed != value)
                {
                    _isLicensed = value;

                    // VmMeet is checked for null because the provider may not have it;
                    // MeetInformationViewModel is used without such a check.
                    if (VmMeet != null)
                        VmMeet.IsLicensed = value;
                    MeetInformationViewModel.SetLicense(value);
                }
            }
        }

        /// <summary>
        /// Order matters here. Xamarin.Essentials must be initialised before Preferences,
        /// MainThread and Connectivity are used. The meet must also be restored before the picker
        /// check below reads MeetInformationViewModel.Id and EndDate. Everything after the toolbar
        /// set-up runs only when the layout contains the left navigation view.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Xamarin.Essentials needs the activity and its saved state before any of its APIs are
            // used.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            // Reads the JSON that the meet-picker callbacks write under the same "meet-item" key;
            // a missing key yields the empty default.
            var meetItemJson = Preferences.Get("meet-item", string.Empty);
            // Values of three characters or fewer are treated as no saved meet; for example "{}"
            // has two characters and is skipped.
            if (!string.IsNullOrEmpty(meetItemJson) && meetItemJson.Length > 3)
            {
                // Uses the same camelCase options as when the meet is saved, so property names
                // match on the way back in.
                MeetInformationViewModel.MeetItem = JsonSerializer.Deserialize<MeetItem>(meetItemJson, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
            }

            Logger.ModuleCalled();

            // The notification channel and push registration are set up only when Play services
            // are available. If not, IsPlayServicesAvailable has already logged and may have
            // called Finish, yet OnCreate still carries on.
            if(IsPlayServicesAvailable())
            {
                CreateNotificationChannel();
                var register = new LTMFirebaseIIDService();
                // Registration runs on the thread pool so its network call stays off the UI
                // thread. The task is not awaited, so its outcome does not reach OnCreate.
                Task.Run(() => { register.SendRegistrationToServer(""); });
            }

            var environment = new EnvironmentService();
            // Analytics is started only when EnvironmentService reports a real-world run; crash
            // reporting is started in both branches.
            if (environment.IsRunningInRealWorld())
            {
                AppCenter.Start("APPCENTER_APP_SECRET", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Crashes));
            }
            else
            {
                AppCenter.Start("APPCENTER_APP_SECRET", typeof(Crashes));
            }

            // Set our view from the "main" layout resource
            AppCompatDelegate.DefaultNightMode = AndroidSettings.ThemeSelection;
            // The night mode from AndroidSettings is applied on the line above, before this
            // inflation, so the layout is created with the chosen theme.
            SetContentView(Resource.Layout.activity_main);
            // Only the presence of detail_master matters here, not its content; it exists only in
            // the two-pane layout variant.
            _twoPanes = FindViewById<TextView>(Resource.Id.detail_master) != null;
            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            // Together with the drawer toggle created below, this turns the toolbar's home button
            // into the drawer opener.
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowTitleEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
            var leftNavigationCard = FindViewById<CardView>(Resource.Id.leftNavigationCard);
            var versionTextView = FindViewById<TextView>(Resource.Id.versionTextView);

            var _leftNavigationView = FindViewById<NavigationView>(Resource.Id.left_navigation_view);
            // When the layout lacks the left navigation view, all remaining set-up is skipped: the
            // banner, drawer, meet picker, menu states, licence check, version text and favourites
            // sync.
            if (_leftNavigationView != null)
            {
                _leftNavigationView.Tag = 0;

                var _statusMessageCard = FindViewById<CardView>(Resource.Id.statusMessageCard);
                if(_statusMessageCard != null)
                {
                    var _statusMessageTextView = FindViewById<TextView>(Resource.Id.statusMessageTextView);
                    if(_statusMessageTextView != null)
                    {
                        // FromEventPattern attaches to the static ConnectivityChanged event on
                        // Subscribe and detaches when the subscription is disposed in OnDestroy.
                        // The closures capture the card and text views found here.
                        _connectivitySubscription = Observable.FromEventPattern<ConnectivityChangedEventArgs>(
                             x => Xamarin.Essentials.Connectivity.ConnectivityChanged += x,
                             x => Xamarin.Essentials.Connectivity.ConnectivityChanged -= x)
                            .Subscribe(e =>
                            {
                                // The event can be raised off the UI thread, so view updates are
                                // posted to the main thread. Exceptions there are caught and
                                // logged rather than crashing the app.
                                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    try
                                    {
                                        // Only NetworkAccess.Internet counts as connected; other
                                        // values such as Local or ConstrainedInternet show the red
                                        // banner. In the connected branch the card is hidden, so
                                        // its green colour and text are set but not visible.
                                        if (e.EventArgs.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                                        {
                                            _statusMessageCard.Visibility = ViewStates.Gone;
                                            _statusMessageCard.SetBackgroundResource(Resource.Color.holo_green_dark);
                                            _statusMessageTextView.Text = "Nettverksfonbindelse gjenopprettet";

                                            Logger.LogWarning($"[{Thread.CurrentThread.ManagedThreadId}] Network connection restored");
                                        }
                                        else
                                        {
                                            _statusMessageCard.Visibility = ViewStates.Visible;
                                            _statusMessageCard.SetBackgroundResource(Resource.Color.holo_red_light);
                                            _statusMessageTextView.Text = "Nettverksfonbindelse mistet";

                                            Logger.LogWarning($"[{Thread.CurrentThread.ManagedThreadId}] Network connection lost");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.WarningException(ex, nameof(OnCreate));
                                    }
                                });
                            });
                    }
                }

                var _drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
                if (_drawerLayout != null)
                {
                    // Links the toolbar's home button to the drawer. OnPostCreate later calls
                    // SyncState so the icon matches the drawer's open or closed state.
                    _mainActivityToggle = new MainActionBarDrawerToggle(this, _drawerLayout, Resource.String.open_drawer, Resource.String.close_drawer);
                    _drawerLayout.AddDrawerListener(_mainActivityToggle);

                    // In a restored activity the FragmentManager recreates the fragments itself.
                    // This branch therefore only re-checks the meet and sets the title, and adds
                    // no fragments.
                    if (savedInstanceState != null)
                    {
                        // The picker appears when there is no meet id or the meet ended more than
                        // one day ago. For example, with EndDate on day D at 18:00 UTC, the picker
                        // returns from day D+1 at 18:00 UTC.
                        if (string.IsNullOrEmpty(MeetInformationViewModel.Id) || MeetInformationViewModel.EndDate.AddDays(1) < DateTime.UtcNow)
                        {
                            // Cancelable = false forces the user to choose. The callback stores
                            // the meet, persists it for the next start, closes the drawer and logs
                            // the choice; it does not update the toolbar title.
                            new MeetListDialogFragment(meetItemResult =>
                            {
                                MeetInformationViewModel.MeetItem = meetItemResult;

                                Preferences.Set("meet-item", JsonSerializer.Serialize<MeetItem>(meetItemResult, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase }));
                                _drawerLayout.CloseDrawer(_leftNavigationView);
                                Analytics.TrackEvent("Meet", new Dictionary<string, string> {
                                        { "Category", "Meet selected" },
                                        { "Meet selected", MeetInformationViewModel.MeetName },
                                    });
                            })
                            { Cancelable = false }.Show(SupportFragmentManager, "What ever");
                        }
                        
                        // In the restored branch the title is set whenever a meet name exists,
                        // even if the picker was just shown for an expired meet.
                        if (!string.IsNullOrEmpty(MeetInformationViewModel.MeetName))
                            SupportActionBar.Title = MeetInformationViewModel.MeetName;
                    }
                    else
                    {
                        // Same check as the restored branch; here the title is set only when the
                        // stored meet is still current.
                        if (string.IsNullOrEmpty(MeetInformationViewModel.Id) || MeetInformationViewModel.EndDate.AddDays(1) < DateTime.UtcNow)
                        {
                            new MeetListDialogFragment(meetItemResult =>
                            {
                                MeetInformationViewModel.MeetItem = meetItemResult;

                                Preferences.Set("meet-item", JsonSerializer.Serialize<MeetItem>(meetItemResult, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase }));
                                _drawerLayout.CloseDrawer(_leftNavigationView);
                                Analytics.TrackEvent("Meet", new Dictionary<string, string> {
                                        { "Category", "Meet selected" },
                                        { "Meet selected", MeetInformationViewModel.MeetName },
                                    });
                            })
                            { Cancelable = false }.Show(SupportFragmentManager, "What ever");
                        }
                        else
                            SupportActionBar.Title = MeetInformationViewModel.MeetName;

                        // One-shot flag: it is cleared before the dialog is shown, so the
                        // notification dialog appears once each time the flag has been set.
                        if (LTMSettings.PushNotification)
                        {
                            LTMSettings.PushNotification = false;
                            new Fragments.NotificationDialogFragment().Show(SupportFragmentManager, "Notifications");
                        }

                        // On a fresh start, if MainFragment is not already visible, first try to
                        // bring back an EventRacesFragment, then a MainFragment. A new
                        // MainFragment is created only when both calls return false.
                        if (!SupportFragmentManagerEx.IsFragmentVisible(SupportFragmentManager, nameof(MainFragment)))
                        {
                            if (!SupportFragmentManagerEx.ResurfaceFragment(SupportFragmentManager, nameof(EventRacesFragment)))
                            {
                                if (!SupportFragmentManagerEx.ResurfaceFragment(SupportFragmentManager, nameof(MainFragment)))
                                {
                                    var mainFragment = new MainFragment();
                                    var ft = SupportFragmentManager.BeginTransaction();
                                    // ToList copies the fragment list before looping. Every
                                    // existing fragment is hidden, so only the newly added
                                    // fragment shows in the container.
                                    foreach (var entry in SupportFragmentManager.Fragments.ToList())
                                        ft.Hide(entry);
                                    ft.Add(Resource.Id.fragment_container, mainFragment, nameof(MainFragment));
                                    // The back-stack name equals the tag. Every screen added in
                                    // this class follows this convention, so later selections can
                                    // find it by class name.
                                    ft.AddToBackStack(nameof(MainFragment));
                                    ft.Commit();
                                }
                            }
                        }
                    }

                }

                var powerManager = (PowerManager)ApplicationContext?.GetSystemService(Context.PowerService);

                var bottomNavigationView = FindViewById<BottomNavigationView>(Resource.Id.nav_view);

                // Each toggle item in the drawer mirrors a stored setting. The checked state and
                // the icon (visible or transparent checkmark) are set together, because the icon
                // is what shows the state.
                IMenu leftNavigationViewMenu = _leftNavigationView.Menu;
                var pushMenuItem = leftNavigationViewMenu.FindItem(Resource.Id.action_bar_notification_my_events);
                if (pushMenuItem != null)
                {
                    pushMenuItem.SetChecked(LTMSettings.PushNotificationCurrentMeetEvents).SetIcon(LTMSettings.PushNotificationCurrentMeetEvents ? Resource.Drawable.checkmark_32 : Resource.Drawable.checkmark_32_transparent);
                }

                var pushMenuItemFavorite = leftNavigationViewMenu.FindItem(Resource.Id.action_bar_notification_favorite);
                if (pushMenuItemFavorite != null)
                {
                    pushMenuItemFavorite.SetChecked(LTMSettings.PushNotificationFavoriteSwimmer).SetIcon(LTMSettings.PushNotificationFavoriteSwimmer ? Resource.Drawable.checkmark_32 : Resource.Drawable.checkmark_32_transparent);
                }

                var pushMenuItemLiveAdvanced = leftNavigationViewMenu.FindItem(Resource.Id.action_bar_live_advanced_navigation);
                if (pushMenuItemLiveAdvanced != null)
                {
                    pushMenuItemLiveAdvanced.SetChecked(LTMSettings.LiveAdvancedNavigation).SetIcon(LTMSettings.LiveAdvancedNavigation ? Resource.Drawable.checkmark_32 : Resource.Drawable.checkmark_32_transparent);
                }

                var syncWithBackendMenuItem = leftNavigationViewMenu.FindItem(Resource.Id.action_bar_favorite_swimmer_sync);
                if (syncWithBackendMenuItem != null)
                {
                    // The SyncFavoriteSwimmerKeys flag of this service drives both the menu state
                    // and whether a main-thread sync runs here.
                    var favoriteSwimmers = (FavoriteSwimmers)StartUp.ServiceProvider.GetService(typeof(FavoriteSwimmers));
                    syncWithBackendMenuItem.SetChecked(favoriteSwimmers.SyncFavoriteSwimmerKeys).SetIcon(favoriteSwimmers.SyncFavoriteSwimmerKeys ? Resource.Drawable.checkmark_32 : Resource.Drawable.checkmark_32_transparent);
                    if (favoriteSwimmers.SyncFavoriteSwimmerKeys)
                    {
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            // The sync result replaces LTMSettings.FavoriteSwimmers. The call is
                            // posted to the main thread and OnCreate does not wait for it.
                            LTMSettings.FavoriteSwimmers = (await ((FavoriteSwimmers)StartUp.ServiceProvider.GetService(typeof(FavoriteSwimmers))).SyncFavoriteSwimmersAsync(LTMSettings.FavoriteSwimmers).ConfigureAwait(true)).ToList();
                        });
                    }
                }

                // In a real environment the licence comes from CheckBilling, which is not awaited,
                // so OnCreate continues while it runs. Elsewhere the app is treated as licensed
                // through the setter, which also updates the view models.
                if (environment.IsRunningInRealWorld())
                {
                    CheckBilling();
                }
                else
                {
                    IsLicensed = true;
                }
                // The drawer's header view at index 0 holds the version TextView.
                var tvVersion = _leftNavigationView.GetHeaderView(0).FindViewById<TextView>(Resource.Id.version);
                if (tvVersion != null && PackageName != null)
                {
                    var versionInfo = PackageManager?.GetPackageInfo(PackageName, 0);
                    // VersionCode is read as a Unix timestamp in seconds and shown as a short date
                    // and a short time. Both parts come from the same UTC DateTimeOffset.
                    if (versionInfo != null) tvVersion.Text = $"{DateTimeOffset.FromUnixTimeSeconds(versionInfo.VersionCode).Date.ToShortDateString()} - {DateTimeOffset.FromUnixTimeSeconds(versionInfo.VersionCode).DateTime.ToShortTimeString()}";
                }

                // This sync runs on the thread pool whatever the SyncFavoriteSwimmerKeys flag is,
                // and it also overwrites LTMSettings.FavoriteSwimmers with its result.
                Task.Run(async () =>
                {
                    LTMSettings.FavoriteSwimmers = (await ((FavoriteSwimmers)StartUp.ServiceProvider.GetService(typeof(FavoriteSwimmers))).SyncFavoriteSwimmersAsync(LTMSettings.FavoriteSwimmers).ConfigureAwait(true)).ToList();
                });
            }
        }

        /// <summary>
        /// Overload for the variant with a PersistableBundle; it makes the same SyncState call as
        /// the one-argument overload further down.
        /// </summary>
        public override void OnPostCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            base.OnPostCreate(savedInstanceState, persistentState);
            Logger.ModuleCalled();
            _mainActivityToggle?.SyncState();
        }

        /// <summary>
        /// The connectivity subscription only reports changes. So each time the activity returns to
        /// the foreground, the banner is set here from the current NetworkAccess.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            Logger.ModuleCalled();
            var _statusMessageCard = FindViewById<CardView>(Resource.Id.statusMessageCard);
            if (_statusMessageCard != null)
            {
                var _statusMessageTextView = FindViewById<TextView>(Resource.Id.statusMessageTextView);
                if (_statusMessageTextView != null)
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        _statusMessageCard.Visibility = ViewStates.Gone;
                        _statusMessageCard.SetBackgroundResource(Resource.Color.holo_green_dark);
                        _statusMessageTextView.Text = "Nettverksfonbindelse gjenopprettet";
                    }
                    else
                    {
                        _statusMessageCard.Visibility = ViewStates.Visible;
                        _statusMessageCard.SetBackgroundResource(Resource.Color.holo_red_light);
                        _statusMessageTextView.Text = "Nettverksfonbindelse mistet";

                        Logger.LogWarning($"[{Thread.CurrentThread.ManagedThreadId}] Network connection lost");
                    }
                }
            }

            // Handlers attached here are removed in OnPause. Keeping them in this pair stops them
            // from being attached twice after a pause and resume.
            VmMeet.MeetObjectList.CollectionChanged += ObjectList_CollectionChanged;

            VmMeetEvents.MeetEvents.Sessions.CollectionChanged += Sessions_CollectionChanged;

            var bottomNavigationView = FindViewById<BottomNavigationView>(Resource.Id.nav_view);
            if (bottomNavigationView != null)
            {
                // Navigation handlers are attached only when the bottom bar exists. The drawer
                // handler is nested inside that check, so a layout without the bottom bar gets no
                // drawer handler either.
                bottomNavigationView.ItemSelected += BottomNavigationView_ItemSelected;

                var leftNavigationView = FindViewById<NavigationView>(Resource.Id.left_navigation_view);
                if (leftNavigationView != null)
                {
                    leftNavigationView.NavigationItemSelected += LeftNavigationView_NavigationItemSelected;
                }
            }
        }

        /// <summary>
        /// Any change to the sessions collection while unlicensed starts the billing and purchase
        /// flow. The returned task is not awaited.
        /// </summary>
        private void Sessions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (!MeetInformationViewModel.IsLicensed)
            {
                CheckBillingAndBuy();
            }

        }

        /// <summary>
        /// Mirrors OnResume, so no handler from this activity stays attached while it is in the
        /// background.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();

            Logger.ModuleCalled();
            // Removing a handler that is not attached does nothing for C# events, so OnPause and
            // OnDestroy can both remove the same handlers.
            VmMeet.MeetObjectList.CollectionChanged -= ObjectList_CollectionChanged;

            VmMeetEvents.MeetEvents.Sessions.CollectionChanged -= Sessions_CollectionChanged;

            var bottomNavigationView = FindViewById<BottomNavigationView>(Resource.Id.nav_view);
            if (bottomNavigationView != null)
            {
                bottomNavigationView.ItemSelected -= BottomNavigationView_ItemSelected;

                var leftNavigationView = FindViewById<NavigationView>(Resource.Id.left_navigation_view);
                if (leftNavigationView != null)
                {
                    leftNavigationView.NavigationItemSelected -= LeftNavigationView_NavigationItemSelected;
                }
            }
        }

        /// <summary>
        /// Each tab switch first checks the licence. It then sets or clears KeepScreenOn and shows
        /// the tab's fragment, reusing an existing one where possible. Home, live and time also log
        /// an analytics event. Exceptions are logged and sent to crash reporting.
        /// </summary>
        private void BottomNavigationView_ItemSelected(object sender, NavigationBarView.ItemSelectedEventArgs e)
        {
            Logger.ModuleCalled();
            try
            {
                // A null event or a missing licence sends the user to the purchase flow, and the
                // tab change is not acted on.
                if (e == null || !MeetInformationViewModel.IsLicensed)
                {
                    CheckBillingAndBuy();
                    return;
                }
                switch (e.Item.ItemId)
                {
                    case Resource.Id.navigation_home:
                        // Leaving the live tab turns KeepScreenOn off again.
                        if (_screenForcedOn)
                        {
                            Window?.ClearFlags(WindowManagerFlags.KeepScreenOn);
                            _screenForcedOn = false;
                        }

                        // This selection was made in code by CloseOpenFragmentsExceptMain, which
                        // has already put MainFragment in place. The flag is reset and nothing
                        // else happens.
                        if (_bottomMenuProgrammaticallySelected)
                        {
                            _bottomMenuProgrammaticallySelected = false;
                            return;
                        }
                        // A SwimmerRacesFragment opened from the main screen carries the tag
                        // suffix "_main", which keeps it apart from the one opened from the
                        // swimmers tab. If it is neither visible nor resurfaced, MainFragment is
                        // resurfaced or created.
                        if (!SupportFragmentManagerEx.IsFragmentVisible(SupportFragmentManager, nameof(SwimmerRacesFragment) + "_main")
                            && !SupportFragmentManagerEx.ResurfaceFragment(SupportFragmentManager, nameof(SwimmerRacesFragment) + "_main", _twoPanes ? nameof(MainFragment) : string.Empty))
                        {
                            if (!SupportFragmentManagerEx.ResurfaceFragment(SupportFragmentManager, nameof(MainFragment)))
                            {
                                var mainFragment = new MainFragment();
                                var ft = SupportFragmentManager.BeginTransaction();
                                foreach (var entry in SupportFragmentManager.Fragments.ToList())
                                    ft.Hide(entry);
                                ft.Add(Resource.Id.fragment_container, mainFragment, nameof(MainFragment));
                                ft.AddToBackStack(nameof(MainFragment));
                                ft.Commit();
                            }
                        }
                        else if (SupportFragmentManagerEx.IsFragmentVisible(SupportFragmentManager, nameof(SwimmerRacesFragment) + "_main"))
                        {
                            // When the detail fragment is on screen, tapping its tab again pops it
                            // and brings its master back. PopBackStackImmediate finishes
                            // synchronously, so the resurface call sees the updated stack.
                            SupportFragmentManager.PopBackStackImmediate();
                            SupportFragmentManagerEx.ResurfaceFragment(SupportFragmentManager, nameof(MainFragment), _twoPanes ? nameof(MainFragment) : string.Empty);
                        }
                        Analytics.TrackEvent("Home", new Dictionary<string, string> {
                                        { "Category", "Home selected" },
                                        { "Home selected", MeetInformationViewModel.MeetName },
                                    });
                        break;
                    case Resource.Id.navigation_live:
                        // Live results keep the screen on while this tab is selected.
                        if (!_screenForcedOn)
                        {
                            Window?.AddFlags(WindowManagerFlags.KeepScreenOn);
                            _screenForcedOn = true;
                        }

                        // The live and time screens have no detail fragment, so only the
                        // reuse-or-create step applies.
                        if (!SupportFragmentManagerEx.ResurfaceFragment(SupportFragmentManager, nameof(LiveFragment),string.Empty))
                        {
                            var liveFragment = new LiveFragment();
                            var ft = SupportFragmentManager.BeginTransaction();
                            foreach (var entry in SupportFragmentManager.Fragments.ToList())
                                ft.Hide(entry);
                            ft.Add(Resource.Id.fragment_container, liveFragment, nameof(LiveFragment));
                            ft.AddToBackStack(nameof(LiveFragment));
                            ft.Commit();
                        }
                        Analytics.TrackEvent("Live", new Dictionary<string, string> {
                                        { "Category", "Live selected" },
                                        { "Live selected", MeetInformationViewModel.MeetName },
                                    });
                        break;
                    case Resource.Id.navigation_swimmers:
                        if (_screenForcedOn)
                        {
                            Window?.ClearFlags(WindowManagerFlags.KeepScreenOn);
                            _screenForcedOn = false;
                        }

                        // Same pattern as the home tab, with SwimmersFragment as the master; its
                        // tag is passed along only in the two-pane layout.
                        if (!SupportFragmentManagerEx.IsFragmentVisible(SupportFragmentManager, nameof(SwimmerRacesFragment))
                            && !SupportFragmentManagerEx.ResurfaceFragment(SupportFragmentManager, nameof(SwimmerRacesFragment), _twoPanes? nameof(SwimmersFragment) : string.Empty))
                        {
                            if (!SupportFragmentManagerEx.ResurfaceFragment(SupportFragmentManager, nameof(SwimmersFragment)))
                            {
                                var bundle = new Bundle();
                                var swimmersFragment = new SwimmersFragment() { Arguments = bundle };
                                var ft = SupportFragmentManager.BeginTransaction();
                                foreach (var entry in SupportFragmentManager.Fragments.ToList())
                                    ft.Hide(entry);
                                ft.Add(Resource.Id.fragment_container, swimmersFragment, nameof(SwimmersFragment));
                                ft.AddToBackStack(nameof(SwimmersFragment));
                                ft.Commit();
                            }
                        }
                        else if(SupportFragmentManagerEx.IsFragmentVisible(SupportFragmentManager, nameof(SwimmerRacesFragment)))
                        {
                            SupportFragmentManager.PopBackStackImmediate();
                            // Unlike the home case, the master is resurfaced here with an empty
                            // second argument even in the two-pane layout.
                            SupportFragmentManagerEx.ResurfaceFragment(SupportFragmentManager, nameof(SwimmersFragment), string.Empty);
                        }
                        break;
                    case Resource.Id.navigation_events:
                        if (_screenForcedOn)
                        {
                            Window?.ClearFlags(WindowManagerFlags.KeepScreenOn);
                            _screenForcedOn = false;
                        }

                        // Same pattern for events, with EventRacesFragment as the detail and
                        // MeetEventsFragment as the master.
                        if (!SupportFragmentManagerEx.IsFragmentVisible(SupportFragmentManager, nameof(EventRacesFragment))
                            && !SupportFragmentManagerEx.ResurfaceFragment(SupportFragmentManager, nameof(EventRacesFragment), _twoPanes ? nameof(MeetEventsFragment) : string.Empty))
                        {
                            if (!SupportFragmentManagerEx.ResurfaceFragment(SupportFragmentManager, nameof(MeetEventsFragment)))
                            {
                                var meetEventsFragment = new MeetEventsFragment();
                                var ft = SupportFragmentManager.BeginTransaction();
                                foreach (var entry in SupportFragmentManager.Fragments.ToList())
                                    ft.Hide(entry);
                                ft.Add(Resource.Id.fragment_container, meetEventsFragment, nameof(MeetEventsFragment));
                                ft.AddToBackStack(nameof(MeetEventsFragment));
                                ft.Commit();
                            }
                        }
                        else if(SupportFragmentManagerEx.IsFragmentVisible(SupportFragmentManager, nameof(EventRacesFragment)))
                        {
                            SupportFragmentManager.PopBackStackImmediate();
                            SupportFragmentManagerEx.ResurfaceFragment(SupportFragmentManager, nameof(MeetEventsFragment), string.Empty);
                        }
                        break;
                    case Resource.Id.navigation_time:
                        if (_screenForcedOn)
                        {
                            Window?.ClearFlags(WindowManagerFlags.KeepScreenOn);
                            _screenForcedOn = false;
                        }

                        if (!SupportFragmentManagerEx.ResurfaceFragment(SupportFragmentManager, nameof(MeetScheduleFragment), string.Empty))
                        {
                            // The empty Bundle gives the fragment non-null Arguments.
                            var bundle = new Bundle();
                            var meetScheduleFragment = new MeetScheduleFragment() { Arguments = bundle };
                            var ft = SupportFragmentManager.BeginTransaction();
                            foreach (var entry in SupportFragmentManager.Fragments.ToList())
                                ft.Hide(entry);
                            ft.Add(Resource.Id.fragment_container, meetScheduleFragment, nameof(MeetScheduleFragment));
                            ft.AddToBackStack(nameof(MeetScheduleFragment));
                            ft.Commit();
                        }
                        Analytics.TrackEvent("Time", new Dictionary<string, string> {
                                        { "Category", "Time selected" },
                                        { "Time selected", MeetInformationViewModel.MeetName },
                                    });
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors in tab navigation are logged and reported, and the tab selection itself
                // stays as the user made it.
                Logger.ErrorException(ex, nameof(BottomNavigationView_ItemSelected));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// On any change to the meet list, copies the licence onto each MeetItem entry; nothing
        /// happens while unlicensed. The exact-type test skips items of any other type, including
        /// subclasses of MeetItem. ToList takes a snapshot before looping.
        /// </summary>
        private void ObjectList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (IsLicensed)
            {
                foreach (var item in VmMeet.MeetObjectList.ToList())
                {
                    if (item.GetType() == typeof(MeetItem))
                    {
                        ((MeetItem)item).IsLicensed = IsLicensed;
                    }
                }
            }
        }

        /// <summary>
        /// Repeats the collection unsubscriptions, which does no harm if OnPause already ran. It
        /// also disposes the connectivity subscription so the static event no longer holds a
        /// handler that captures this activity's views.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            Logger.ModuleCalled();
            VmMeet.MeetObjectList.CollectionChanged -= ObjectList_CollectionChanged;

            VmMeetEvents.MeetEvents.Sessions.CollectionChanged -= Sessions_CollectionChanged;
            _connectivitySubscription?.Dispose();
        }

        /// <summary>
        /// Returns true only for the home button. Null items, the refresh action, the unlicensed
        /// path and exceptions return false; other items return the base result.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Logger.ModuleCalled();
            if (item == null)
                return false;

            try
            {
                // Unlicensed users can neither open the drawer from the toolbar nor refresh; any
                // option starts the purchase flow instead.
                if (MeetInformationViewModel.IsLicensed)
                {
                    if (item != null)
                    {
                        switch (item.ItemId)
                        {
                            case Android.Resource.Id.Home:
                                // Lets the drawer toggle open or close the drawer from the home
                                // button.
                                _mainActivityToggle?.OnOptionsItemSelected(item);
                                return true;
                            case Resource.Id.action_bar_refresh:
                                // Only fragments currently visible get Refresh; hidden fragments
                                // in the container are left alone.
                                foreach (var frag in SupportFragmentManager.Fragments.ToList())
                                {
                                    if (frag.IsVisible)
                                    {
                                        ((ISupportFragment)frag)?.Refresh();
                                    }
                                }
                                break;
                            default:
                                return base.OnOptionsItemSelected(item);
                        }
                    }
                }
                else
                {
                    CheckBillingAndBuy();
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex, nameof(OnOptionsItemSelected));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return false;
        }


        /// <summary>
        /// Inflates the toolbar menu that contains the action_bar_refresh item handled above.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            Logger.ModuleCalled();
            MenuInflater.Inflate(Resource.Menu.action_bar_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            Logger.ModuleCalled();
            if (outState == null)
                return;

            var _drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            if (_drawerLayout != null)
            {
                // Stores whether the left drawer is open, as "Opened" or "Closed" under
                // "DrawerState", before the base call saves the rest of the state.
                outState.PutString("DrawerState", _drawerLayout.IsDrawerOpen((int)GravityFlags.Left) ? "Opened" : "Closed");
            }

            base.OnSaveInstanceState(outState);
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            Logger.ModuleCalled();
            // Syncs the toggle's icon with the drawer state once restoration has finished.
            _mainActivityToggle?.SyncState();
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            Logger.ModuleCalled();
            // Needed because the manifest flags stop rotation from recreating the activity, so the
            // toggle must hear about configuration changes from here.
            _mainActivityToggle?.OnConfigurationChanged(newConfig);
        }

        /// <summary>
        /// Handles drawer entries and then closes the drawers. Unlike the bottom bar, these entries
        /// are not gated by the licence.
        /// </summary>
        private void LeftNavigationView_NavigationItemSelected(object sender, NavigationView.NavigationItemSelectedEventArgs e)
        {
            Logger.ModuleCalled();
            switch (e.MenuItem.ItemId)
            {
                case Resource.Id.action_bar_help:
                    new Fragments.HelpDialogFragment().Show(SupportFragmentManager, "Help");
                    Analytics.TrackEvent("Help", new Dictionary<string, string> {
                        { "Category", "Help selected" },
                        { "Help selected", MeetInformationViewModel.MeetName }
                    });
                    break;
                case Resource.Id.action_bar_meets:
                    // This callback persists the new meet under "meet-item" and logs the change.
                    // Unlike the start-up picker, this dialog can be cancelled, and it does not
                    // set the title.
                    var meets = new MeetListDialogFragment(meetItemResult =>
                    {
                        MeetInformationViewModel.MeetItem = meetItemResult;

                        Preferences.Set("meet-item", JsonSerializer.Serialize<MeetItem>(meetItemResult, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase }));
                        Analytics.TrackEvent("Meet", new Dictionary<string, string> {
                            { "Category", "Meet changed" },
                            { "Meet changed", meetItemResult.Name }
                        });
                    });
                    // Fragments from the previous meet are cleared back to the main screen before
                    // the picker opens.
                    CloseOpenFragmentsExceptMain();
                    meets.Show(SupportFragmentManager, "Meets");
                    break;
                case Resource.Id.action_bar_notification_my_events:
                    // The item's checked state is flipped first, then stored in settings and shown
                    // by the icon. Registration is then sent again in the background.
                    e.MenuItem.SetChecked(!e.MenuItem.IsChecked);
                    LTMSettings.PushNotificationCurrentMeetEvents = e.MenuItem.IsChecked;
                    e.MenuItem.SetIcon(e.MenuItem.IsChecked ? Resource.Drawable.checkmark_32 : Resource.Drawable.checkmark_32_transparent);
                    // Register
                    var register = new LTMFirebaseIIDService();
                    Task.Run(() => { register.SendRegistrationToServer(""); });
                    break;
                case Resource.Id.action_bar_notification_favorite:
                    e.MenuItem.SetChecked(!e.MenuItem.IsChecked);
                    LTMSettings.PushNotificationFavoriteSwimmer = e.MenuItem.IsChecked;
                    e.MenuItem.SetIcon(e.MenuItem.IsChecked ? Resource.Drawable.checkmark_32 : Resource.Drawable.checkmark_32_transparent);
                    // Register
                    register = new LTMFirebaseIIDService();
                    Task.Run(() => { register.SendRegistrationToServer(""); });
                    break;
                case Resource.Id.action_bar_favorite_swimmer_sync:
                    e.MenuItem.SetChecked(!e.MenuItem.IsChecked);
                    var favoriteSwimmers = (FavoriteSwimmers)StartUp.ServiceProvider.GetService(typeof(FavoriteSwimmers));
                    // The service flag is flipped separately from the menu item. Both start from
                    // the same value set in OnCreate, which keeps them in step.
                    favoriteSwimmers.SyncFavoriteSwimmerKeys = !favoriteSwimmers.SyncFavoriteSwimmerKeys;
                    e.MenuItem.SetIcon(e.MenuItem.IsChecked ? Resource.Drawable.checkmark_32 : Resource.Drawable.checkmark_32_transparent);
                    // Turning sync on runs the first sync and replaces the local favourites list
                    // with its result. Turning it off signs out through B2CAuthenticationService.
                    // Both run on the main thread and are not awaited.
                    if (favoriteSwimmers.SyncFavoriteSwimmerKeys)
                    {
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            LTMSettings.FavoriteSwimmers = (await favoriteSwimmers.FirstSyncFavoriteSwimmersAsync(LTMSettings.FavoriteSwimmers).ConfigureAwait(true)).ToList();
                        });
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await ((B2CAuthenticationService)StartUp.ServiceProvider.GetService(typeof(B2CAuthenticationService))).SignOutAsync().ConfigureAwait(true);
                        });
                    }
                    break;
                case Resource.Id.action_bar_live_advanced_navigation:
                    // Only stores the preference and updates the icon; nothing else reacts here.
                    e.MenuItem.SetChecked(!e.MenuItem.IsChecked);
                    e.MenuItem.SetIcon(e.MenuItem.IsChecked ? Resource.Drawable.checkmark_32 : Resource.Drawable.checkmark_32_transparent);
                    LTMSettings.LiveAdvancedNavigation = e.MenuItem.IsChecked;
                    break;
                case Resource.Id.action_bar_documents:
                    // Documents fill the container like the non-live tabs, so KeepScreenOn is
                    // cleared here too.
                    if (_screenForcedOn)
                    {
                        Window?.ClearFlags(WindowManagerFlags.KeepScreenOn);
                        _screenForcedOn = false;
                    }

                    if (!SupportFragmentManagerEx.ResurfaceFragment(SupportFragmentManager, nameof(DocumentsFragment), string.Empty))
                    {
                        var bundle = new Bundle();
                        var documentsFragment = new DocumentsFragment() { Arguments = bundle };
                        var ft = SupportFragmentManager.BeginTransaction();
                        foreach (var entry in SupportFragmentManager.Fragments.ToList())
                            ft.Hide(entry);
                        ft.Add(Resource.Id.fragment_container, documentsFragment, nameof(DocumentsFragment));
                        ft.AddToBackStack(nameof(DocumentsFragment));
                        ft.Commit();
                    }
                    Analytics.TrackEvent("Document", new Dictionary<string, string> {
                        { "Category", "Document selected" },
                        { "Document selected", MeetInformationViewModel.MeetName }
                    });
                    break;
                case Resource.Id.action_bar_theme:
                    var themes = ApplicationContext?.Resources?.GetStringArray(Resource.Array.colormode_options);
                    var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                    builder.SetTitle(Resource.String.theme);
                    int checkedItem;
                    // Maps the stored night mode to a dialog index: ModeNightNo gives 0,
                    // ModeNightYes 1, ModeNightFollowSystem 2, ModeNightAuto 3, and anything else
                    // 0. The order of the colormode_options array must match this mapping.
                    switch (AndroidSettings.ThemeSelection)
                    {
                        case AppCompatDelegate.ModeNightNo: checkedItem = 0; break;
                        case AppCompatDelegate.ModeNightYes: checkedItem = 1; break;
                        case AppCompatDelegate.ModeNightFollowSystem: checkedItem = 2; break;
                        case AppCompatDelegate.ModeNightAuto: checkedItem = 3; break;
                        default: checkedItem = 0; break;
                    }
                    // Picking an entry stores the matching mode, applies it and recreates the
                    // activity. For example, index 1 stores ModeNightYes.
                    builder.SetSingleChoiceItems(Resource.Array.colormode_options, checkedItem, (s, ev) =>
                    {
                        switch (ev.Which)
                        {
                            case 0: AndroidSettings.ThemeSelection = (int)AppCompatDelegate.ModeNightNo; break;
                            case 1: AndroidSettings.ThemeSelection = (int)AppCompatDelegate.ModeNightYes; break;
                            case 2: AndroidSettings.ThemeSelection = (int)AppCompatDelegate.ModeNightFollowSystem; break;
                            case 3: AndroidSettings.ThemeSelection = (int)AppCompatDelegate.ModeNightAuto; break;
                        }
                        AppCompatDelegate.DefaultNightMode = AndroidSettings.ThemeSelection;
                        // Recreate rebuilds the activity with a saved-state bundle, so OnCreate
                        // then takes the restored branch and adds no new fragments.
                        Recreate();
                    });
                    // The handler is empty; pressing the button just closes the dialog.
                    builder.SetPositiveButton("OK", (s, ev) =>
                    {
                    });
                    builder.Show();
                    break;
                default:
                    break;
            }
            // Runs after every drawer entry, including the default case.
            var _drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            if (_drawerLayout != null)
            {
                _drawerLayout.CloseDrawers();
            }
        }

        /// <summary>
        /// Pops one back-stack entry for each fragment currently present, then makes sure
        /// MainFragment shows and selects the home tab. For example, three fragments give three
        /// PopBackStackImmediate calls; a call on an empty stack returns false and does nothing.
        /// With one fragment or none, nothing happens.
        /// </summary>
        private void CloseOpenFragmentsExceptMain()
        {
            Logger.ModuleCalled();
            // Raised for the whole operation and lowered in finally, so OnBackPressed stays inert
            // even if an exception interrupts the pops.
            _isCloseOpenFragmentsExceptMain = true;
            try
            {
                if (SupportFragmentManager?.Fragments?.Count > 1)
                {
                    // count is captured once, because each pop changes Fragments.Count during the
                    // loop.
                    for (int i = 0, count = SupportFragmentManager.Fragments.Count(); i < count; i++)
                    {
                        SupportFragmentManager.PopBackStackImmediate();
                    }

                    // After popping, MainFragment is brought back if it still exists; otherwise a
                    // new one is added in the usual way.
                    if (!SupportFragmentManagerEx.ResurfaceFragment(SupportFragmentManager, nameof(MainFragment)))
                    {
                        var mainFragment = new MainFragment();
                        var ft = SupportFragmentManager.BeginTransaction();
                        foreach (var entry in SupportFragmentManager.Fragments.ToList())
                            ft.Hide(entry);
                        ft.Add(Resource.Id.fragment_container, mainFragment, nameof(MainFragment));
                        ft.AddToBackStack(nameof(MainFragment));
                        ft.Commit();
                    }

                    var bottomNavigationView = FindViewById<BottomNavigationView>(Resource.Id.nav_view);
                    if (bottomNavigationView != null)
                    {
                        // The flag is set before the selection, so
                        // BottomNavigationView_ItemSelected returns early for this change made in
                        // code.
                        _bottomMenuProgrammaticallySelected = true;
                        bottomNavigationView.SelectedItemId = Resource.Id.navigation_home;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex, nameof(CloseOpenFragmentsExceptMain));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            finally
            {
                _isCloseOpenFragmentsExceptMain = false;
            }
        }

        /// <summary>
        /// With more than one fragment, Back returns to the main screen in one step instead of
        /// popping entries one at a time. With one fragment or none, the default handling runs.
        /// Presses that arrive during CloseOpenFragmentsExceptMain are ignored.
        /// </summary>
        public override void OnBackPressed()
        {
            Logger.ModuleCalled();
            try
            {
                if (!_isCloseOpenFragmentsExceptMain)
                {
                    if (SupportFragmentManager.Fragments.Count > 1)
                    {
                        CloseOpenFragmentsExceptMain();
                    }
                    else
                    {
                        base.OnBackPressed();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex, nameof(OnBackPressed));
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            Logger.ModuleCalled();
            // Passes activity results to AuthenticationContinuationHelper from
            // Microsoft.Identity.Client, which an interactive sign-in needs to complete.
            AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
        }

        /// <summary>
        /// Checks existing purchases and, when none match, starts a purchase. It returns false only
        /// when the billing connection fails; otherwise it returns true whatever the licence
        /// outcome. The connection is closed in finally.
        /// </summary>
        private async Task<bool> CheckBillingAndBuy()
        {
            Logger.ModuleCalled();
            var billing = CrossInAppBilling.Current;
            try
            {
                try
                {
                    var subscriptionId = "subscription_monthly_01";
                    var productId = "unlimited_access";
                    if (!await billing.ConnectAsync(true).ConfigureAwait(true))
                    {
                        return false;
                    }

                    var subscriptionPurchases = await billing.GetPurchasesAsync(ItemType.Subscription).ConfigureAwait(true);
                    // A monthly subscription grants the licence. If there is none, the one-time
                    // product is checked, and only after that is a purchase offered.
                    if (subscriptionPurchases != null && subscriptionPurchases.Any(p => string.Equals(p.ProductId, subscriptionId)))
                    {
                        IsLicensed = true;
                    }
                    else
                    {
                        var inAppPurchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase).ConfigureAwait(true);
                        if (inAppPurchases != null && inAppPurchases.Any(p => string.Equals(p.ProductId, productId)))
                        {
                            IsLicensed = true;
                        }
                        else
                        {
                            // BuySubscription opens and closes its own billing connection while
                            // this one is still open.
                            var isLicensed = await BuySubscription().ConfigureAwait(true);
                            IsLicensed = isLicensed;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.ErrorException(ex, nameof(CheckBillingAndBuy));
                    // An exception during the check or the purchase leaves the app licensed.
                    IsLicensed = true;
                }
            }
            finally
            {
                await billing.DisconnectAsync().ConfigureAwait(true);
            }

            return true;
        }

        /// <summary>
        /// Decides the licence at start-up without offering a purchase. The order is: an active
        /// monthly or yearly subscription, then the one-time product, then the server response.
        /// Returns false if billing cannot connect, otherwise the resulting IsLicensed.
        /// </summary>
        private async Task<bool> CheckBilling()
        {
            Logger.ModuleCalled();
            var billing = CrossInAppBilling.Current;
            try
            {
                var subscriptionMonthlyId = "subscription_monthly_01";
                var subscriptionYearlyId = "subscription_yearly_01";
                var productId = "unlimited_access";
                if (!await billing.ConnectAsync(true).ConfigureAwait(true))
                {
                    return false;
                }

                try
                {
                    var subscriptionPurchases = await billing.GetPurchasesAsync(ItemType.Subscription).ConfigureAwait(true);
                    // Either subscription id counts. The token and product id sent below are taken
                    // from the first entry of the purchase list.
                    if (subscriptionPurchases != null && subscriptionPurchases.Any(p => string.Equals(p.ProductId, subscriptionMonthlyId) || string.Equals(p.ProductId, subscriptionYearlyId)))
                    {
                        AndroidSettings.AndroidPurchaseToken = subscriptionPurchases.First().PurchaseToken;

                        using HttpClient client = new HttpClient();
                        var receipt = new GoogleReceipt() { PurchaseToken = subscriptionPurchases.First().PurchaseToken };
                        receipt.BundleId = "no.welterix.andorid.livetimingmedleyreader";
                        receipt.Id = subscriptionPurchases.First().ProductId;
                        var receiptSerialized = JsonSerializer.Serialize(receipt, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
                        using var request = new StringContent(receiptSerialized, Encoding.UTF8, "application/json");
                        // The receipt is posted to the validation endpoint, but the response is
                        // not checked; the licence is granted after the call in any case.
                        await client.PostAsync(new Uri($"{GlobalConstants.WebServiceUri}api/GoogleIAPValidation"), request).ConfigureAwait(true);

                        IsLicensed = true;
                    }
                    else
                    {
                        var inAppPurchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase).ConfigureAwait(true);
                        // Because of |=, a licence that is already true stays true even when no
                        // matching in-app purchase is found.
                        IsLicensed |= inAppPurchases != null && inAppPurchases.Any(p => string.Equals(p.ProductId, productId));
                        if (!IsLicensed)
                        {
                            using HttpClient client = new HttpClient();
                            var receipt = new GoogleReceipt();
                            var receiptSerialized = JsonSerializer.Serialize(receipt, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
                            using var request = new StringContent(receiptSerialized, Encoding.UTF8, "application/json");
                            // With no local purchase, an empty receipt is posted, and only an HTTP
                            // 200 response grants the licence.
                            var response = await client.PostAsync(new Uri($"{GlobalConstants.WebServiceUri}api/GoogleIAPValidation"), request).ConfigureAwait(true);
                            IsLicensed = response.StatusCode == System.Net.HttpStatusCode.OK;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.ErrorException(ex, nameof(CheckBilling));
                    // Any failure in the purchase queries or the HTTP calls grants the licence.
                    IsLicensed = true;
                }
            }
            finally
            {
                await billing.DisconnectAsync().ConfigureAwait(true);
            }

            // When licensed, the flag is copied to each MeetItem in a snapshot of the list, with
            // the work posted to the main thread.
            if (IsLicensed && VmMeet?.MeetObjectList != null)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    foreach (var item in VmMeet.MeetObjectList.ToList())
                    {
                        if (item.GetType() == typeof(MeetItem))
                        {
                            ((MeetItem)item).IsLicensed = IsLicensed;
                        }
                    }
                });
            }

            return IsLicensed;
        }

        /// <summary>
        /// Requests the purchase of subscription_monthly_01 and reports success when the store
        /// returns a purchase object; a null result gives false. An exception is traced and sets
        /// IsLicensed to true, while the method still returns false.
        /// </summary>
        private async Task<bool> BuySubscription()
        {
            Logger.ModuleCalled();
            bool purchaseSuccess = false;
            var billing = CrossInAppBilling.Current;
            try
            {
                var productId = "subscription_monthly_01";
                if (!await billing.ConnectAsync(true).ConfigureAwait(true))
                {
                    return false;
                }

                try
                {
                    var purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase).ConfigureAwait(true);
                    // Process purchase.
                    if (purchase != null)
                    {
                        purchaseSuccess = true;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError("Exception BuySubscription: " + ex.Message);
                    IsLicensed = true;
                }
            }
            finally
            {
                await billing.DisconnectAsync().ConfigureAwait(true);
            }

            return purchaseSuccess;
        }

        /// <summary>
        /// Returns true only for ConnectionResult.Success. A user-resolvable error is logged and
        /// returns false without showing a dialog. Any other error finishes the activity and also
        /// returns false.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {
            Logger.ModuleCalled();
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    Logger.LogError($"[{Thread.CurrentThread.ManagedThreadId}] {GoogleApiAvailability.Instance.GetErrorString(resultCode)}");
                }
                else
                {
                    Logger.LogWarning($"[{Thread.CurrentThread.ManagedThreadId}] This device is not supported");
                    Finish();
                }
                return false;
            }
            Logger.LogInformation($"[{Thread.CurrentThread.ManagedThreadId}] Google Play Services is available.");
            return true;
        }

        void CreateNotificationChannel()
        {
            Logger.ModuleCalled();
            // Only works on Api Levels >= 26
            // Android Oreo and Up
            // https://developer.android.com/about/versions/oreo/android-8.0#notifications
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                // The channel id doubles as the channel name, and the description is empty.
                var name = CHANNEL_ID;
                var description = "";
                // Disposing after the call releases only the managed wrapper; the channel itself
                // has been registered with the system by CreateNotificationChannel.
                using var channel = new NotificationChannel(CHANNEL_ID, name, NotificationImportance.Default) { Description = description };
                var notificationManager = (NotificationManager)GetSystemService(NotificationService);
                notificationManager?.CreateNotificationChannel(channel);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Xamarin.Essentials needs permission results forwarded here to complete the
            // permission requests it has made.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
