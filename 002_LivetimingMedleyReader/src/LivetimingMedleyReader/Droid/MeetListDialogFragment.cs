/*
 * Shows a dialog that lists swim meets grouped under month headers, lets the user pick a year and
 * opens the chosen meet. The list, the year, the licence flag and the refresh command live in the
 * meet-list view model; this fragment binds a recycler adapter, a year spinner and a
 * pull-to-refresh layout to them in OnViewCreated. The view model also drives each card through
 * BindViewHolder, where swipes step the year and long presses count towards a free licence. A
 * click on a licensed meet hands the item to the constructor's callback and dismisses the dialog.
 * A click on an unlicensed meet opens the purchase dialog instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using Android.Gms.Common;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using GalaSoft.MvvmLight.Helpers;
using LivetimingHub.Helpers;
using LivetimingHub.Models;
using LivetimingHub.ViewModels;
using LivetimingMedleyReader.Droid.Adapters;
using LivetimingMedleyReader.Droid.Helpers;
using Microsoft.Extensions.Logging;
using MvvmHelpers;
using Xamarin.Essentials;
using static Android.Views.View;

namespace LivetimingMedleyReader.Droid
{
    using System.Threading.Tasks;
    using AndroidX.Fragment.App;
    using LivetimingHub.Resources;

    public class MeetListDialogFragment : AppCompatDialogFragment
    {
        #region Fields

        /// <summary>
        /// Resolved from the shared service provider when the fragment is constructed, so
        /// StartUp.ServiceProvider must be built before any instance is created.
        /// </summary>
        private ILogger<MeetListDialogFragment> Logger =
            (ILogger<MeetListDialogFragment>)StartUp.ServiceProvider.GetService(
                typeof(ILogger<MeetListDialogFragment>));

        /// <summary>
        /// MvvmLight bindings made for the fragment's lifetime; OnDestroyView detaches and clears
        /// them.
        /// </summary>
        private readonly List<Binding> _bindings = new();
        /// <summary>
        /// Holds the collection-changed subscription so OnDestroyView can dispose it with one Clear
        /// call.
        /// </summary>
        private readonly System.Reactive.Disposables.CompositeDisposable _subscriptions = new();

        private Spinner Swimmeetview_spinnerYearCollection;

        /// <summary>
        /// Resolved from the service provider; every list, year and licence value the dialog shows
        /// comes from this view model.
        /// </summary>
        private IMeetListViewModel VmMeetList =
            (IMeetListViewModel)StartUp.ServiceProvider.GetService(typeof(IMeetListViewModel));

        /// <summary>
        /// Receives the chosen MeetItem in OnItemClick just before the dialog dismisses itself.
        /// </summary>
        private Action<MeetItem> DialogMeetItemSelected;

        /// <summary>
        /// Counts very long presses on cards for this fragment instance; OnVeryLongPress writes the
        /// running total to settings after each press.
        /// </summary>
        private int LongPressCounter;

        #endregion

        #region Constructors

        public MeetListDialogFragment(Action<MeetItem> dialogMeetItemResult)
        {
            DialogMeetItemSelected = dialogMeetItemResult;
        }
        #endregion


        /// <summary>
        /// Sizes the dialog window once it is showing: width is 95% of the screen, capped at 570
        /// dp, and height is the full screen height, both in pixels. Example: 400 dp wide at
        /// density 2 gives 760 px, below the 1140 px cap; 800 dp wide gives 1520 px, so the cap of
        /// 1140 px is used.
        /// </summary>
        public override void OnStart()
        {
            Logger.ModuleCalled(nameof(this.OnStart));
            base.OnStart();

            var screenWidth = Activity.Resources?.Configuration?.ScreenWidthDp ?? 0;
            var screenHeight = Activity.Resources?.Configuration?.ScreenHeightDp ?? 0;
            var screenDensity = Activity.Resources?.DisplayMetrics?.Density ?? 0;
            var newWidth = screenWidth * 0.95 * screenDensity > (int)(570 * screenDensity) ? (int)(570 * screenDensity) : (int)(screenWidth * 0.95 * screenDensity);
            Dialog.Window?.SetLayout((int)newWidth, (int)(screenHeight * screenDensity));
        }

        /// <summary>
        /// Repeats the OnStart sizing so a rotation or resize recomputes the width cap and height
        /// from the new configuration.
        /// </summary>
        public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
        {
            Logger.ModuleCalled(nameof(this.OnConfigurationChanged));
            base.OnConfigurationChanged(newConfig);

            var screenWidth = Activity.Resources?.Configuration?.ScreenWidthDp ?? 0;
            var screenHeight = Activity.Resources?.Configuration?.ScreenHeightDp ?? 0;
            var screenDensity = Activity.Resources?.DisplayMetrics?.Density ?? 0;
            var newWidth = screenWidth * 0.95 * screenDensity > (int)(570 * screenDensity) ? (int)(570 * screenDensity) : (int)(screenWidth * 0.95 * screenDensity);
            Dialog.Window?.SetLayout((int)newWidth, (int)(screenHeight * screenDensity));
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            Logger.ModuleCalled(nameof(this.OnCreate));
            base.OnCreate(savedInstanceState);
            Logger.LogDebug($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] {nameof(OnCreate)}");

            // Keeps this fragment instance, with its callback and long-press counter, across
            // configuration changes instead of recreating it.
            RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Logger.ModuleCalled(nameof(this.OnCreateView));

            if(inflater == null)
            {
                return null;
            }
            // attachToRoot is false because the dialog fragment attaches the returned view itself.
            View view = inflater.Inflate(Resource.Layout.dialog_frag_meetlist, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            Logger.ModuleCalled(nameof(this.OnViewCreated));
            if(view == null)
            {
                return;
            }

            // Seeds the view model with the stored licence flag so cards render before the
            // background billing check below completes.
            this.VmMeetList.IsLicensed = LTMSettings.SettingsIsLicensed;

            // One adapter serves both row kinds: the type array and the layout array are matched
            // by index, so month headers use the month card and meets use the meet card.
            var adapter = VmMeetList.MeetObjectList.GetObservableMulticlassRecyclerAdapter(
                BindViewHolder,
                new[]
                    {
                        typeof(MeetItemMonthBaseModel),
                        typeof(MeetItem)
                    },
                new[]
                    {
                        Resource.Layout.included_card_meet_month,
                        Resource.Layout.included_card_meet_item
                    },
                OnItemClick,
                null);

            TextView MeetListViewHeadline = view.FindViewById<TextView>(Resource.Id.meetlistview_textview_headline);
            if(MeetListViewHeadline?.Text != null)
            {
                MeetListViewHeadline.Text = "Livetiming Medley Reader";
            }

            // Find the RecyclerView
            RecyclerView _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.meetlistview_recyclerview);
            if(_recyclerView != null)
            {
                // Create and set the layout manager
                using(var layoutManager = new LinearLayoutManager(Activity))
                {
                    _recyclerView.SetLayoutManager(layoutManager);
                    _recyclerView.SetAdapter(adapter);
                }
            }

            var Swimmeetview_shoppingcartimage = view.FindViewById<ImageView>(Resource.Id.swimmeetview_shoppingcartimage);

            if(Swimmeetview_shoppingcartimage != null)
            {
                // The purchase dialog's callback redraws every card on the main thread so
                // licence-dependent text updates after a purchase.
                Observable.FromEventPattern(
                        h => Swimmeetview_shoppingcartimage.Click += h,
                        h => Swimmeetview_shoppingcartimage.Click -= h)
                    .Subscribe(c =>
                        {
                            PurchaseDialogFragment productDialog = new(isLicensed => MainThread.BeginInvokeOnMainThread(() => adapter.NotifyDataSetChanged()));
                            productDialog.Show(FragmentManager, "What ever");
                        });
            }

            ArrayAdapter<string> yearsSpinnerAdapter = new ArrayAdapter<string>(Context, Resource.Layout.view_spinner_meetlist_year, VmMeetList.Years);

            //Set year selection

            try
            {
                yearsSpinnerAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

                // Billing is only queried when Play Services is present and no free licence was
                // earned. Otherwise the user is treated as licensed and that is written back to
                // settings.
                if(IsPlayServicesAvailable() && LTMSettings.SettingsIsFreeLicence == false)
                {
                    // Runs off the UI thread. Both the view model and settings are written only
                    // when the billing answer differs from the current flag, which avoids needless
                    // change notifications.
                    Task.Run(async () =>
                    {
                        bool check_license =
                            await ((BillingSupport)StartUp.ServiceProvider.GetService(typeof(BillingSupport)))
                                .IsLicensedAsync()
                                .ConfigureAwait(true);

                        if(VmMeetList.IsLicensed != check_license)
                        {
                            VmMeetList.IsLicensed = check_license;
                            LTMSettings.SettingsIsLicensed = check_license;
                        }
                    });
                }
                else
                {
                    VmMeetList.IsLicensed = true;
                    LTMSettings.SettingsIsLicensed = true;
                }

                this.Swimmeetview_spinnerYearCollection = view.FindViewById<Spinner>(Resource.Id.swimmeetview_spinner_year_collection);

                if(Swimmeetview_spinnerYearCollection != null)
                {
                    // The Where filter drops selections made while the refresh command cannot
                    // execute, such as a load that is still running. Each accepted position maps
                    // to its Years entry, and that year is then loaded in the background.
                    Observable.FromEventPattern<AdapterView.ItemSelectedEventArgs>(
                            h => Swimmeetview_spinnerYearCollection.ItemSelected += h,
                            h => Swimmeetview_spinnerYearCollection.ItemSelected -= h)
                        .Where(x => VmMeetList.RefreshAsyncCommand.CanExecute(null))
                        .Subscribe(x =>
                        {
                            VmMeetList.Year = VmMeetList.Years.ElementAt(x.EventArgs.Position);
                            Task.Run(async () => await VmMeetList.RefreshAsyncCommand.ExecuteAsync().ConfigureAwait(true));
                        });

                    // The adapter is attached after the subscription exists, so the initial
                    // selection below is also observed.
                    Swimmeetview_spinnerYearCollection.Adapter = yearsSpinnerAdapter;
                    Swimmeetview_spinnerYearCollection.Prompt = LocalizedString.text_choose_year;

                    // Preselects the spinner on the view model's current year. When the year is
                    // not in Years, FindIndex returns -1 and the spinner keeps its default.
                    if(VmMeetList.Years.ToList().FindIndex(x => x == VmMeetList.Year) > -1)
                    {
                        Swimmeetview_spinnerYearCollection.SetSelection(
                            VmMeetList.Years.ToList().FindIndex(x => x == VmMeetList.Year));
                    }
                }

                SwipeRefreshLayout _refresher = view.FindViewById<SwipeRefreshLayout>(Resource.Id.meetlistview_swipe_refresher);

                if(_refresher != null)
                {
                    _refresher.SetColorSchemeResources(
                        Resource.Color.xamarin_blue,
                        Resource.Color.xamarin_purple,
                        Resource.Color.xamarin_orange,
                        Resource.Color.xamarin_teal);

                    // A pull gesture starts the same refresh command the spinner uses.
                    Observable.FromEventPattern(
                            h => _refresher.Refresh += h,
                            h => _refresher.Refresh -= h)
                        .Subscribe(async c => await VmMeetList.RefreshAsyncCommand.ExecuteAsync().ConfigureAwait(true));

                    // One-way binding: the spinner animation follows UiViewModelIsBussy, so it
                    // stops when the view model reports it is no longer busy.
                    _bindings.Add(this.VmMeetList.SetBinding(() => VmMeetList.UiViewModelIsBussy, _refresher, () => _refresher.Refreshing, BindingMode.OneWay));
                }


                // Only this subscription goes into _subscriptions, so OnDestroyView removes this
                // handler from MeetObjectList.
                _subscriptions.Add(Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                        h => VmMeetList.MeetObjectList.CollectionChanged += h,
                        h => VmMeetList.MeetObjectList.CollectionChanged -= h)
                    .Subscribe(e =>
                {
                    // Collection events may arrive from a background refresh, so adapter and
                    // scroll work is marshalled to the main thread.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        if(e.EventArgs.Action == NotifyCollectionChangedAction.Reset
                            || e.EventArgs.Action == NotifyCollectionChangedAction.Remove
                            || e.EventArgs.Action == NotifyCollectionChangedAction.Add)
                        {
                            adapter?.NotifyDataSetChanged();

                            // The nullable comparison is false when there is no index, so no
                            // scroll happens. Scrolling to 0 first, then to the index, lands the
                            // list on the row the view model reports.
                            var collectionIndex = VmMeetList?.GetObjectCollectionIndex();
                            if(collectionIndex > -1 && _recyclerView != null)
                            {
                                _recyclerView.ScrollToPosition(0);
                                _recyclerView.ScrollToPosition(collectionIndex.GetValueOrDefault());
                            }
                        }
                    });
                }));

            }
            finally
            {
                // The spinner adapter object is disposed whether or not the setup above throws.
                yearsSpinnerAdapter?.Dispose();
            }
        }

        public override void OnPause()
        {
            Logger.ModuleCalled(nameof(this.OnPause));
            base.OnPause();
            // Pairs with ViewModelDidAppear in OnResume, so the view model sees each visible
            // period begin and end.
            this.VmMeetList.ViewModelDidDisappear();
        }

        /// <summary>
        /// Loads a year only when the tapped entry differs from the current Year, then refreshes in
        /// the background.
        /// </summary>
        private void YearCollectionViewSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (this.VmMeetList.Years[e.Position] != VmMeetList.Year)
            {
                VmMeetList.Year = VmMeetList.Years[e.Position];

                Task.Run(async () =>
                {
                    await this.VmMeetList.RefreshAsyncCommand.ExecuteAsync().ConfigureAwait(true);
                });
            }
        }

        public override void OnDestroyView()
        {
            Logger.ModuleCalled(nameof(this.OnDestroyView));
            base.OnDestroyView();
            // Detaches every binding before clearing the list, and Clear on the composite disposes
            // its subscriptions while leaving it reusable for the next OnViewCreated.
            _bindings.ForEach(x => x.Detach());
            _bindings.Clear();
            _subscriptions.Clear();
        }

        public override void OnResume()
        {
            Logger.ModuleCalled(nameof(this.OnResume));
            base.OnResume();

            View meetListfragment = View;

            // Forces the root view's layout bounds to the full display size in pixels before the
            // view model is told it has appeared.
            meetListfragment.Layout(0, 0, 
                Activity.Resources?.DisplayMetrics?.WidthPixels ?? 0, 
                Activity.Resources?.DisplayMetrics?.HeightPixels ?? 0);

            this.VmMeetList.ViewModelDidAppear();
        }

        /// <summary>
        /// Called for every bind of a recycled holder. Removing each handler before adding it
        /// leaves at most one copy of each fragment handler per holder, however often it is
        /// rebound.
        /// </summary>
        private void BindViewHolder(CachingTouchViewHolder holder, object item, int position)
        {
            holder.OnVeryLongPressCallback -= this.OnVeryLongPress;
            holder.OnVeryLongPressCallback += this.OnVeryLongPress;

            holder.OnLeftSwipeCallback -= this.OnSwipeLeft;
            holder.OnLeftSwipeCallback += this.OnSwipeLeft;

            holder.OnRightSwipeCallback -= this.OnSwipeRight;
            holder.OnRightSwipeCallback += this.OnSwipeRight;

            if (item.GetType() == typeof(MeetItem))
            {
                MeetItem tmpItem = (MeetItem)item;

                var MeetDayImage = holder.FindCachedViewById<ImageView>(Resource.Id.includedcardmeetitem_imageview_medleyIcon);
                MeetDayImage?.SetImageResource(Resource.Drawable.logo01);

                var MeetStartDay = holder.FindCachedViewById<TextView>(Resource.Id.includedcardmeetitem_textview_startmonth);

                // The startmonth view gets the three-letter month in invariant culture, such as
                // "Mar", taken from the local start date. The startday view gets the day number.
                if (MeetStartDay?.Text != null) MeetStartDay.Text = tmpItem.StartDate.ToLocalTime().ToString("MMM", CultureInfo.InvariantCulture);

                var MeetStartMonth = holder.FindCachedViewById<TextView>(Resource.Id.includedcardmeetitem_textview_startday);

                if (MeetStartMonth?.Text != null) MeetStartMonth.Text = tmpItem.StartDate.ToLocalTime().Day.ToString(CultureInfo.InvariantCulture);
        
                var MeetEndDayImage = holder.FindCachedViewById<ImageView>(Resource.Id.includedcardmeetitem_imageview_media_end);
                MeetEndDayImage?.SetImageResource(Resource.Drawable.logo01);

                var MeetEndDay = holder.FindCachedViewById<TextView>(Resource.Id.includedcardmeetitem_textview_endmonth);

                // End date uses the same split: the endmonth view gets the abbreviated month and
                // the endday view gets the day number, both from local time.
                if (MeetEndDay?.Text != null) MeetEndDay.Text = tmpItem.EndDate.ToLocalTime().ToString("MMM", CultureInfo.InvariantCulture);
                 
                var MeetEndMonth = holder.FindCachedViewById<TextView>(Resource.Id.includedcardmeetitem_textview_endday);

                if (MeetEndMonth?.Text != null) MeetEndMonth.Text = tmpItem.EndDate.ToLocalTime().Day.ToString(CultureInfo.InvariantCulture);

                var MeetName = holder.FindCachedViewById<TextView>(Resource.Id.includedcardmeetitem_textview_meetname);
        
                if (MeetName?.Text != null) MeetName.Text = tmpItem.Name;

                var meetLocation = holder.FindCachedViewById<TextView>(Resource.Id.includedcardmeetitem_textview_meetlocation);

                if (meetLocation != null)
                {
                    // The location text is bound to IsLicensed, so it switches between the
                    // location and the needs-license text whenever the licence flag changes. The
                    // binding is stored on the holder.
                    holder.SaveBinding(meetLocation, this.VmMeetList.SetBinding(() => VmMeetList.IsLicensed).WhenSourceChanges(() =>
                    {
                        // Shows the real location when either this meet or the whole app is
                        // licensed.
                        meetLocation.Text = (tmpItem.IsLicensed || this.VmMeetList.IsLicensed) ? tmpItem.Location : LocalizedString.text_needs_license;
                    }));
                }

                var MeetHasStartList = holder.FindCachedViewById<ImageView>(Resource.Id.includedcardmeetitem_imageview_startlist);
                // Each dot is gray when its own flag is set. Otherwise it is dark if any of start,
                // heat or result list is shown, and white if none is. Example: ShowStartList false
                // and ShowResultList true gives a dark start dot and a gray result dot.
                MeetHasStartList?.SetImageResource(tmpItem.ShowStartList ? Resource.Drawable.gray_dot : (tmpItem.ShowStartList || tmpItem.ShowHeatList || tmpItem.ShowResultList ? Resource.Drawable.dark_dot : Resource.Drawable.white_dot));

                var MeetHasHeatList = holder.FindCachedViewById<ImageView>(Resource.Id.includedcardmeetitem_imageview_heatlist);
                MeetHasHeatList?.SetImageResource(tmpItem.ShowHeatList ? Resource.Drawable.gray_dot : (tmpItem.ShowStartList || tmpItem.ShowHeatList || tmpItem.ShowResultList ? Resource.Drawable.dark_dot : Resource.Drawable.white_dot));

                var MeetHasResultList = holder.FindCachedViewById<ImageView>(Resource.Id.includedcardmeetitem_imageview_resultslist);
                MeetHasResultList?.SetImageResource(tmpItem.ShowResultList ? Resource.Drawable.gray_dot : (tmpItem.ShowStartList || tmpItem.ShowHeatList || tmpItem.ShowResultList ? Resource.Drawable.dark_dot : Resource.Drawable.white_dot));

                var MeetHasTimeSchedule = holder.FindCachedViewById<ImageView>(Resource.Id.includedcardmeetitem_imageview_timeschedule);
                // The time-schedule dot uses ShowTimeSchedule for gray, but its dark-versus-white
                // fallback still looks only at the three list flags.
                MeetHasTimeSchedule?.SetImageResource(tmpItem.ShowTimeSchedule ? Resource.Drawable.gray_dot : (tmpItem.ShowStartList || tmpItem.ShowHeatList || tmpItem.ShowResultList ? Resource.Drawable.dark_dot : Resource.Drawable.white_dot));
            }

            if (item.GetType() == typeof(MeetItemMonthBaseModel))
            {
                var MonthHeader = holder.FindCachedViewById<TextView>(Resource.Id.includedcardmeetmonth_textview_headline);

                // Title-cases the month name with the current culture, so "march" becomes "March".
                if (MonthHeader?.Text != null) MonthHeader.Text = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(((MeetItemMonthBaseModel)item).MonthName);
            }
        }

        /// <summary>
        /// Steps Year up by one while it is below the largest entry in Years. Example: Years
        /// {"2022","2023","2024"} and Year "2023" gives "2024". It does nothing when Year is not
        /// numeric or Years is empty.
        /// </summary>
        private void OnSwipeLeft()
        {
            if(int.TryParse(VmMeetList.Year, out int selectedYear) && VmMeetList.Years.Count > 0)
            {
                if(selectedYear < VmMeetList.Years.Max(x => int.Parse(x, CultureInfo.InvariantCulture))) 
                {
                    selectedYear = selectedYear + 1;
                    VmMeetList.Year = selectedYear.ToString(CultureInfo.InvariantCulture);
                    // Moving the spinner makes its ItemSelected subscription load the new year;
                    // Year itself is already set here.
                    if(Swimmeetview_spinnerYearCollection != null) Swimmeetview_spinnerYearCollection.SetSelection(VmMeetList.Years.ToList().FindIndex(x => x == VmMeetList.Year));
                }
            }
        }

        /// <summary>
        /// Mirror of OnSwipeLeft: steps Year down by one while it is above the smallest entry in
        /// Years, then moves the spinner to match.
        /// </summary>
        private void OnSwipeRight()
        {
            if(int.TryParse(VmMeetList.Year, out int selectedYear) && VmMeetList.Years.Count > 0)
            {
                if(selectedYear > VmMeetList.Years.Min(x => int.Parse(x, CultureInfo.InvariantCulture))) 
                {
                    selectedYear = selectedYear - 1;
                    VmMeetList.Year = selectedYear.ToString(CultureInfo.InvariantCulture);

                    if(Swimmeetview_spinnerYearCollection != null) Swimmeetview_spinnerYearCollection.SetSelection(VmMeetList.Years.ToList().FindIndex(x => x == VmMeetList.Year));
                }
            }
        }

        /// <summary>
        /// Each very long press raises the counter and stores it in settings. If the free-licence
        /// flag then reads true, both settings and the view model are marked licensed, which
        /// updates bound location texts.
        /// </summary>
        private void OnVeryLongPress(int position, Android.Views.View view, MotionEvent e)
        {
            LongPressCounter++;
            LTMSettings.SettingsIsFreeLicenceCounter = LongPressCounter;
            if(LTMSettings.SettingsIsFreeLicence)
            {
                LTMSettings.SettingsIsLicensed = true;
                this.VmMeetList.IsLicensed = true;
            }
        }

        /// <summary>
        /// Only MeetItem rows react, so month headers are ignored. A position outside the list
        /// makes ElementAt throw, and the catch below reports it.
        /// </summary>
        private void OnItemClick(int oldPosition, View oldView, int newPosition, View newView)
        {
            Logger.ModuleCalled(nameof(this.OnItemClick));
            try
            {
                if(VmMeetList.MeetObjectList?.ElementAt(newPosition) != null && VmMeetList.MeetObjectList != null
                    && VmMeetList.MeetObjectList?.ElementAt(newPosition)?.GetType() == typeof(MeetItem))
                {
                    // A meet opens only with a livetiming path and a licence, either on the item
                    // or app-wide.
                    if(((MeetItem)VmMeetList.MeetObjectList.ElementAt(newPosition))?.MedleyLivetimingPath != null
                        && (((MeetItem)VmMeetList.MeetObjectList.ElementAt(newPosition)).IsLicensed || this.VmMeetList.IsLicensed))
                    {
                        // Stores the chosen meet's path in settings before the callback runs.
                        LTMSettings.SelectedMeetId = ((MeetItem)VmMeetList.MeetObjectList.ElementAt(newPosition)).MedleyLivetimingPath;

                        MeetItem selectedItem = (MeetItem)VmMeetList.MeetObjectList.ElementAt(newPosition);
                        // Copies the app-wide licence onto the item so the receiver of the
                        // callback sees it as licensed.
                        selectedItem.IsLicensed = selectedItem.IsLicensed || this.VmMeetList.IsLicensed;
                        this.DialogMeetItemSelected.Invoke(selectedItem);
                        ((MainActivity)Activity).SupportActionBar.Title = ((MeetItem)VmMeetList.MeetObjectList.ElementAt(newPosition)).Name;
                        LTMFirebaseIIDService register = new LTMFirebaseIIDService();
                        // Registration with the server runs in the background so dismissing the
                        // dialog is not delayed.
                        Task.Run(() => register.SendRegistrationToServer(""));
                        this.Dismiss();
                    }
                    else
                    {
                        // Unlicensed or pathless meets open the purchase dialog; its callback
                        // redraws the list so newly licensed cards update.
                        RecyclerView _recyclerView = View.FindViewById<RecyclerView>(Resource.Id.meetlistview_recyclerview);

                        if(_recyclerView != null)
                        {
                            PurchaseDialogFragment productDialog = new(isLicensed => MainThread.BeginInvokeOnMainThread(() => _recyclerView.GetAdapter().NotifyDataSetChanged()));
                            productDialog.Show(FragmentManager, "What ever");
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Any failure in the click path is reported to App Center Crashes and logged, not
                // rethrown to the UI.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                Logger.LogCritical($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] {e.Message}", e);
            }
        }
        /// <summary>
        /// Returns true only when Play Services reports Success. Failures the user can fix are
        /// logged as errors with the service's error text; any other failure is logged as an
        /// unsupported device.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {
            Logger.ModuleCalled(nameof(this.IsPlayServicesAvailable));
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Xamarin.Essentials.Platform.CurrentActivity);
            if(resultCode != ConnectionResult.Success)
            {
                if(GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    Logger.LogError($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] {GoogleApiAvailability.Instance.GetErrorString(resultCode)}");
                }
                else
                {
                    Logger.LogWarning($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] This device is not supported");
                }
                return false;
            }
            else
            {
                Logger.LogInformation($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] Google Play Services is available.");
                return true;
            }
        }
    }

}
