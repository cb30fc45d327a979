/*
 * Shows the live view of one heat on Android: a recycler list with one row per lane, fed by the
 * live view model's PresentingLanes, with header texts, heat navigation and an options menu for
 * estimated times and race order. OnCreateView inflates the layout and shows a skeleton
 * placeholder. OnViewCreated builds the lane adapter, the fragment-level bindings and the event
 * subscriptions, and OnDestroyView detaches them. BindViewHolderPresentingGroupItemCollection
 * wires every lane row to its PresentingLaneItem through bindings stored on the view holder, and
 * starts per-lane progress and colour animators. Those animators are tracked in a shared list and
 * in two per-lane dictionaries, and are cancelled on pause, on hide and on structural list
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.RecyclerView.Widget;
using Microsoft.Extensions.Logging;
using GalaSoft.MvvmLight.Helpers;
using Android.OS;
using Android.Views;
using Android.Widget;
using Xamarin.Essentials;
using LivetimingHub.Models;
using LivetimingHub.ViewModels;
using LivetimingMedleyReader.Droid.Adapters;
using LivetimingHub;
using AndroidButton = Android.Widget.Button;
using Android.Animation;
using Android.Graphics;
using static Android.Icu.Text.CaseMap;
using GalaSoft.MvvmLight.Command;
using System.Threading.Tasks;
using LivetimingHub.Helpers;
using LivetimingMedleyReader.Droid.Fragments;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Reactive.Linq;
using AndroidX.CardView.Widget;
using System.Reactive.Concurrency;
using AndroidOrientation = Android.Content.Res.Orientation;
using Android.Content;
using MvvmHelpers;
using MvvmHelpers.Interfaces;
using LivetimingMedleyReader.Droid.Helpers;
using LivetimingMedleyReader.Droid.ViewInit;
using System.Collections.Specialized;
using Fragment = AndroidX.Fragment.App.Fragment;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using Android.Runtime;

namespace LivetimingMedleyReader.Droid.Fragments
{
    /// <summary>
    /// Fragment for the live lane list. Both view models and the logger are resolved from the
    /// service provider when the instance is constructed, so every callback in the class works
    /// against the same instances for the fragment's lifetime.
    /// </summary>
    public class LiveFragment : Fragment, ISupportFragment
    {
        /// <summary>
        /// Used as the logging scope name in OnCreate.
        /// </summary>
        static readonly string TAG = typeof(LiveFragment).Name;

        /// <summary>
        /// Resolved from the StartUp service provider once per fragment instance; every lifecycle
        /// method logs its own name through it.
        /// </summary>
        private Microsoft.Extensions.Logging.ILogger<LiveFragment> Logger = (Microsoft.Extensions.Logging.ILogger<LiveFragment>)StartUp.ServiceProvider.GetService(typeof(Microsoft.Extensions.Logging.ILogger<LiveFragment>));
        /// <summary>
        /// Unlike the other view models, this is an expression-bodied property on a different
        /// provider, so it is looked up again on each access. It supplies the meet name for
        /// analytics events and the lane count for the skeleton.
        /// </summary>
        static LivetimingHub.ViewModels.IMeetInformationViewModel MeetInformationViewModel => (IMeetInformationViewModel)ServicesConfiguration.ServiceProvider.GetService(typeof(IMeetInformationViewModel));

        /// <summary>
        /// Source of the lane collection, header texts, heat navigation commands and refresh
        /// command used throughout the fragment.
        /// </summary>
        ILiveViewModel VmLive = (ILiveViewModel)StartUp.ServiceProvider.GetService(typeof(ILiveViewModel));
        /// <summary>
        /// Supplies the event titles shown in the spinner and the session/event tree used to map a
        /// spinner position to an event number.
        /// </summary>
        IMeetEventsViewModel VmMeetEvents = (IMeetEventsViewModel)StartUp.ServiceProvider.GetService(typeof(IMeetEventsViewModel));

        /// <summary>
        /// Created in OnViewCreated and set to null in OnDestroyView, which is why later callers
        /// reach it with the null-conditional operator.
        /// </summary>
        private ObservableMulticlassRecyclerAdapter<PresentingLaneItem, CachingTouchViewHolder> _raceItemAdapter;
        /// <summary>
        /// Bindings owned by the fragment itself; they are detached in OnDestroyView. Row-level
        /// bindings are kept on each view holder instead, not here.
        /// </summary>
        private readonly System.Collections.Generic.List<GalaSoft.MvvmLight.Helpers.Binding> _bindings = new System.Collections.Generic.List<Binding>();
        /// <summary>
        /// Pull-to-refresh container; its Refreshing state follows the view model's busy flag
        /// through a binding.
        /// </summary>
        private AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout? _refresher;

        // Animations
        private readonly System.Collections.Generic.List<AnimatorSet> animatorSets = new System.Collections.Generic.List<AnimatorSet>();
        /// <summary>
        /// Running lane progress animator per lane, keyed by LaneIndicatorText. AnimateLaneProgress
        /// cancels and removes any existing entry before adding a new one, because Dictionary.Add
        /// throws when the key is already present.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, AnimatorSet> _laneAnimatorSet = new System.Collections.Generic.Dictionary<string, AnimatorSet>();
        /// <summary>
        /// Running background colour animator per lane, kept under the same key and in step with
        /// the lane progress animator.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, AnimatorSet> _colorAnimatorSet = new System.Collections.Generic.Dictionary<string, AnimatorSet>();

        // States
        private bool _showEstimatedFinalTime;
        /// <summary>
        /// Set by the EventDescription binding just before it changes the spinner selection, so
        /// that the ItemSelected handler can tell a hub-driven change from a user pick and clear
        /// the flag afterwards.
        /// </summary>
        private bool _isUpdatingFromHub;
        /// <summary>
        /// Holds the lane collection-changed subscription. Clearing it in OnDestroyView disposes
        /// the subscription while keeping the container usable for the next OnViewCreated.
        /// </summary>
        private readonly System.Reactive.Disposables.CompositeDisposable _subscriptions = new();

        // Root layout for skeleton
        private LinearLayout SkeletonLayout;

        /// <summary>
        /// Tells the live view model it is visible again whenever the fragment resumes.
        /// </summary>
        public override void OnResume()
        {
            Logger.ModuleCalled(nameof(OnResume));
            base.OnResume();

            if (VmLive != null)
            {
                ((IBaseViewModel)VmLive).ViewModelDidAppear();
            }
        }

        /// <summary>
        /// Hiding stops all animations and marks every lane to restart its progress animation, then
        /// tells the view model it disappeared. Showing again only calls ViewModelDidAppear when
        /// the view model is not already visible, and brings back the skeleton if no lanes are
        /// present yet.
        /// </summary>
        public override void OnHiddenChanged(bool hidden)
        {
            Logger.ModuleCalled(nameof(OnHiddenChanged));
            base.OnHiddenChanged(hidden);

            if (hidden)
            {
                // Cancels each tracked animator over a snapshot of the list; the list is then
                // emptied because cancelled animators are never restarted, and AnimateLaneProgress
                // creates fresh ones.
                foreach (var animatorSet in animatorSets.ToList())
                {
                    animatorSet.Cancel();
                }

                animatorSets.Clear();

                if (VmLive != null)
                {
                    foreach (var presentingLaneItem in VmLive.PresentingLanes.ToList())
                    {
                        // Resetting the tick and raising AnimationNeedsToStart makes the row's
                        // LaneAnimation binding rebuild the progress animation from the current
                        // state once the lane is bound and visible again.
                        presentingLaneItem.RaceStartTimeTick = 0;
                        presentingLaneItem.AnimationNeedsToStart = true;
                    }

                    ((IBaseViewModel)VmLive).ViewModelDidDisappear();
                }
            }
            else if (!((IBaseViewModel)VmLive).ViewModelIsVisible && VmLive != null)
            {
                ((IBaseViewModel)VmLive).ViewModelDidAppear();

                // With lanes already present the list itself is shown, so the placeholder is only
                // brought back for an empty collection.
                if (VmLive.PresentingLanes.Count == 0)
                {
                    ShowSkeleton(true);
                }
            }
        }

        /// <summary>
        /// Does the same teardown as the hidden branch of OnHiddenChanged: cancels every tracked
        /// animator, flags each lane for an animation restart and tells the view model it
        /// disappeared.
        /// </summary>
        public override void OnPause()
        {
            Logger.ModuleCalled(nameof(OnPause));
            base.OnPause();

            foreach (var animatorSet in animatorSets.ToList())
	        {
                animatorSet.Cancel();
            }

            animatorSets.Clear();

            if (VmLive != null)
	        {
                foreach (var presentingLaneItem in VmLive.PresentingLanes.ToList())
                {
                    presentingLaneItem.RaceStartTimeTick = 0;
                    presentingLaneItem.AnimationNeedsToStart = true;
                }

                ((IBaseViewModel)VmLive).ViewModelDidDisappear();
            }

        }

        public override void OnDestroyView()
        {
            Logger.ModuleCalled(nameof(OnDestroyView));
            base.OnDestroyView();

            // The adapter, bindings and the lanes' subscription end with the view; OnViewCreated
            // makes them anew.
            _raceItemAdapter = null;
            // Detaching stops each fragment-level binding from writing into views that belong to
            // the destroyed view hierarchy.
            _bindings.ForEach(x => x.Detach());
            _bindings.Clear();
            _subscriptions.Clear();
        }

        /// <summary>
        /// Turns on the options menu and restores the estimated-final-time toggle from the bundle.
        /// The key must match the one written in OnSaveInstanceState; with no saved state the
        /// toggle stays false.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            Logger.ModuleCalled(nameof(OnCreate));   
            base.OnCreate(savedInstanceState);

            using (Logger.BeginScope(TAG))
            {
                Logger.LogDebug($"[{Thread.CurrentThread.ManagedThreadId}] OnCreateView");

                HasOptionsMenu = true;

                // A null bundle means first creation, so the field keeps its default of false.
                if (savedInstanceState != null)
                    _showEstimatedFinalTime = savedInstanceState.GetBoolean("showEstimatedFinalTime");
            }
        }

        /// <summary>
        /// Inflates the fragment layout, keeps a reference to the skeleton container and shows the
        /// placeholder straight away. If the inflater is null, both the view and SkeletonLayout
        /// stay null and ShowSkeleton does nothing.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Logger.ModuleCalled(nameof(OnCreateView));

            var view = inflater?.Inflate(2131492936, container, false);

            SkeletonLayout = view?.FindViewById<LinearLayout>(2131296908);

            ShowSkeleton(true);

            return view;
        }

        /// <summary>
        /// Wires the whole screen once the view exists: lane list, pull-to-refresh, list-change
        /// handling, navigation controls, header bindings and the event spinner. A null view
        /// returns before anything is created, leaving _raceItemAdapter null.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            Logger.ModuleCalled(nameof(OnViewCreated));

            if (view == null)
            {
                return;
            }

            // One view type only: each PresentingLaneItem is inflated from view_lane_item, bound
            // by BindViewHolderPresentingGroupItemCollection, and clicks go to
            // OnClickToggleExpand.
            _raceItemAdapter = ObservableMulticlassRecyclerAdapterExtensionsAndroid.GetObservableMulticlassRecyclerAdapter<PresentingLaneItem>(
                VmLive.PresentingLanes, BindViewHolderPresentingGroupItemCollection, new[] { typeof(PresentingLaneItem) },
                new[] { Resource.Layout.view_lane_item },
                OnClickToggleExpand);

            // Recycle view
            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.lanesRecyclerView);

            // The lane list is laid out vertically with a LinearLayoutManager tied to the hosting
            // activity.
            if (recyclerView != null)
            {
                using (var layoutManager = new LinearLayoutManager(Activity))
                {
                    recyclerView.SetLayoutManager(layoutManager);
                    recyclerView.SetAdapter(_raceItemAdapter);
                }
            }

            _refresher = view.FindViewById<AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout>(Resource.Id.swipe_refresher);

            if (_refresher != null)
            {
                // Cycles the refresh spinner through four colour resources.
                _refresher.SetColorSchemeResources(Resource.Color.check, Resource.Color.accentBlue, Resource.Color.accentRed, Resource.Color.accentYellow);

                // Each swipe runs the view model's refresh command, but only when CanExecute
                // allows it, so a refresh already in progress is not started again.
                // ConfigureAwait(true) resumes on the captured context after the await.
                var refresh = Observable
                    .FromEventPattern(
                        ev => _refresher.Refresh += ev,
                        ev => _refresher.Refresh -= ev)
                    .Subscribe(async e =>
                    {
                        if (((ICommand)((IBaseViewModel)VmLive).RefreshAsyncCommand).CanExecute(null))
                        {
                            await ((IBaseViewModel)VmLive).RefreshAsyncCommand.ExecuteAsync().ConfigureAwait(true);
                        }
                    });

                // Keeps the refresh spinner showing while the view model reports busy and hides it
                // when busy clears.
                _bindings.Add(
                             this.SetBinding(() => VmLive.UiViewModelIsBussy, () => _refresher.Refreshing)
                );
            }

            // Reacts to lane collection changes on the main thread, because the collection may be
            // changed from a background thread. Only Reset, Add and Remove trigger the rebuild
            // below; Replace and Move notifications are ignored here.
            _subscriptions.Add(Observable
                .FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                    ev => VmLive.PresentingLanes.CollectionChanged += ev,
                    ev => VmLive.PresentingLanes.CollectionChanged -= ev)
                .Subscribe(e =>
                {
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        if (e.EventArgs.Action == NotifyCollectionChangedAction.Reset || e.EventArgs.Action == NotifyCollectionChangedAction.Add || e.EventArgs.Action == NotifyCollectionChangedAction.Remove)
                        {
                            // Structural changes invalidate every running lane animation, so all
                            // tracked animators are cancelled before the rows are rebound.
                            foreach (var animatorSet in animatorSets.ToList())
                            {
                                animatorSet.Cancel();
                            }

                            animatorSets.Clear();

                            // Example: after a Reset that leaves 0 lanes the skeleton returns;
                            // after lanes are added, for instance 8, it is removed and the real
                            // list shows.
                            if (VmLive.PresentingLanes.Count > 0)
                            {
                                ShowSkeleton(false);
                            }
                            else
                            {
                                ShowSkeleton(true);
                            }

                            // Rebinds every visible row; that re-runs the row binder, which
                            // recreates its bindings and animations for the new data.
                            _raceItemAdapter?.NotifyDataSetChanged();
                        };
                    });
                }));

            // Previous button
            var _previousMeetEventItemButton = view.FindViewById<Android.Widget.ImageButton>(Resource.Id.previousMeetEventItemButton);

            // Click is routed through an observable into PreviousMeetEventItemButton_Click. The
            // button is only shown when advanced live navigation is enabled in the settings.
            if (_previousMeetEventItemButton != null)
            {
                Observable
                    .FromEventPattern(
                        ev => _previousMeetEventItemButton.Click += ev,
                        ev => _previousMeetEventItemButton.Click -= ev)
                    .Subscribe(e =>
                        {
                            PreviousMeetEventItemButton_Click(e.Sender, (EventArgs)e.EventArgs);
                        });
                _previousMeetEventItemButton.Visibility = LTMSettings.LiveAdvancedNavigation ? ViewStates.Visible : ViewStates.Gone;
            }


            // Next button
            var _nextMeetEventItemButton = view.FindViewById<Android.Widget.ImageButton>(Resource.Id.nextMeetEventItemButton);

            // Same wiring as the previous button, forwarding to NextMeetEventItemButton_Click
            // under the same settings flag.
            if (_nextMeetEventItemButton != null)
            {
                Observable
                    .FromEventPattern(
                        ev => _nextMeetEventItemButton.Click += ev,
                        ev => _nextMeetEventItemButton.Click -= ev)
                    .Subscribe(e =>
                        {
                            NextMeetEventItemButton_Click(e.Sender, (EventArgs)e.EventArgs);
                        });

                _nextMeetEventItemButton.Visibility = LTMSettings.LiveAdvancedNavigation ? ViewStates.Visible : ViewStates.Gone;
            }

            // Next and previous cards
            CardView nextCardView = view.FindViewById<CardView>(Resource.Id.previousclick);

            // Both navigation cards follow the same advanced-navigation setting as the buttons.
            if (nextCardView != null)
            {
                nextCardView.Visibility = LTMSettings.LiveAdvancedNavigation ? ViewStates.Visible : ViewStates.Gone;
            }

            CardView previousCardView = view.FindViewById<CardView>(Resource.Id.nextclick);

            if (previousCardView != null)
            {
                previousCardView.Visibility = LTMSettings.LiveAdvancedNavigation ? ViewStates.Visible : ViewStates.Gone;
            }


            CardView spinnerCardView = view.FindViewById<CardView>(Resource.Id.spinnerClick);

            // Event description
            var _eventDescription = view.FindViewById<TextView>(Resource.Id.dayAndEventTime);

            // The description text is rebuilt whenever EventDescription changes. It shows the
            // description alone, or the description and the page title on two lines; for example
            // "100m medley" with title "Final" gives "100m medley\nFinal".
            if (_eventDescription != null)
            {
                _bindings.Add(this.SetBinding(
                    () => VmLive.EventDescription)
                    .WhenSourceChanges(() =>
                    {
                        _eventDescription.Text = string.IsNullOrEmpty(VmLive.PageTitleText) ? VmLive.EventDescription : VmLive.EventDescription + "\n" + VmLive.PageTitleText;
                    })
                );

                // Visibility is the inverse of the navigation controls: the plain description
                // shows only when advanced navigation is off.
                _eventDescription.Visibility = LTMSettings.LiveAdvancedNavigation ? ViewStates.Gone : ViewStates.Visible;
            }

            // Heatstatus
            var _heatStatus = view.FindViewById<TextView>(Resource.Id.text_view_heat_status);

            // Heat status follows StopWatchTimeText; the binding is only made when the view's
            // current text is non-null.
            if (_heatStatus != null)
            {
                var _heatStatusText = _heatStatus.Text;

                if (_heatStatusText != null)
                {
                    _bindings.Add(this.SetBinding(
                        () => VmLive.StopWatchTimeText, () => _heatStatus.Text));
                }
            }

            var _heatNumber = view.FindViewById<TextView>(Resource.Id.heat_number);

            if (_heatNumber != null)
            {
                var _heatNumberText = _heatNumber.Text;

                if (_heatNumberText != null)
                {
                    // Example: HeatNumber 3 shows "Heat: 3"; 0 or any negative value shows a
                    // single space.
                    _bindings.Add(
                        this.SetBinding(() => VmLive.HeatNumber, () => _heatNumber.Text)
                        .ConvertSourceToTarget((val) =>
                    {
                        return val > 0 ? $"Heat: {val}" : " ";
                    })
                    );
                }
            }

            var _heatEstimatedStartTime = view.FindViewById<TextView>(Resource.Id.heat_estimated_start_time);

            if (_heatEstimatedStartTime != null)
            {
                var _heatEstimatedStartTimeText = _heatEstimatedStartTime.Text;

                if (_heatEstimatedStartTimeText != null)
                {
                    // A positive start time is formatted with ClockTimeToString; 0 or less shows a
                    // single space.
                    _bindings.Add(this.SetBinding(
                        () => VmLive.HeatEstimatedStartTime, () => _heatEstimatedStartTime.Text)
                        .ConvertSourceToTarget((val) =>
                        {
                            return val > 0 ? val.ClockTimeToString() : " ";
                        })
                    );
                }
            }

            // The spinner entries are a copy of MeetEventsTitle taken at this moment, so titles
            // added later do not appear until the view is created again.
            ArrayAdapter<string> spinnerArrayAdapter = new ArrayAdapter<string>(Context,
                Resource.Layout.spinner_item, VmMeetEvents.MeetEventsTitle.ToArray());
            try
            {
                spinnerArrayAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

                var liveCollectionViewSpinner = view.FindViewById<Android.Widget.Spinner>(Resource.Id.spinnerEventsDropdown);

                if (liveCollectionViewSpinner != null)
                {
                    liveCollectionViewSpinner.Adapter = spinnerArrayAdapter;
                    liveCollectionViewSpinner.Prompt = "Velg øvelse";

                    // Preselects the title that exactly equals the current EventDescription;
                    // FindIndex returns -1 when none matches, and the spinner then keeps its
                    // default position.
                    if (VmMeetEvents.MeetEventsTitle.FindIndex(x => x == VmLive.EventDescription) > -1)
                    {
                        liveCollectionViewSpinner.SetSelection(VmMeetEvents.MeetEventsTitle.FindIndex(x => x == VmLive.EventDescription));
                    }

                    // User selections go to LiveCollectionViewSpinner_ItemSelected; this
                    // subscription is not added to _subscriptions.
                    Observable
                        .FromEventPattern<AdapterView.ItemSelectedEventArgs>(
                            ev => liveCollectionViewSpinner.ItemSelected += ev,
                            ev => liveCollectionViewSpinner.ItemSelected -= ev)
                        .Subscribe(e =>
                        {
                            LiveCollectionViewSpinner_ItemSelected(e.Sender, e.EventArgs);
                        });

                    // The spinner shows only in advanced navigation mode, like the previous and
                    // next controls.
                    liveCollectionViewSpinner.Visibility = LTMSettings.LiveAdvancedNavigation ? ViewStates.Visible : ViewStates.Gone;
                }

                // Keeps the spinner in step with the hub: when EventDescription changes, the first
                // title that contains it, compared case-insensitively, becomes the selection. This
                // is looser than the exact match used for the initial selection.
                var eventDescriptionBinding = this.SetBinding(
                        () => this.VmLive.EventDescription)
                        .WhenSourceChanges(() =>
                        {
                            Logger.LogDebug($"[{Thread.CurrentThread.ManagedThreadId}] EventDescription");

                            if (VmMeetEvents.MeetEventsTitle.FindIndex(x => x.Contains(VmLive.EventDescription, StringComparison.OrdinalIgnoreCase)) > -1)
                            {
                                // Setting another selection fires ItemSelected. The flag tells the
                                // handler that this change came from the hub and not from the
                                // user; it stays clear when the selection stays, so the user's
                                // next pick is not ignored.
                                var hubIndex = VmMeetEvents.MeetEventsTitle.FindIndex(x => x.Contains(VmLive.EventDescription, StringComparison.OrdinalIgnoreCase));
                                _isUpdatingFromHub = liveCollectionViewSpinner?.SelectedItemPosition != hubIndex;
                                liveCollectionViewSpinner?.SetSelection(hubIndex);
                            }
                        });

                _bindings.Add(eventDescriptionBinding);

                // A change of PageTitleText rebuilds the description with the same one-line or
                // two-line rule as the EventDescription binding, so either property changing keeps
                // the text current.
                var pageTitleBinding = this.SetBinding(
                        () => VmLive.PageTitleText)
                        .WhenSourceChanges(() =>
                        {
                            Logger.LogDebug($"[{Thread.CurrentThread.ManagedThreadId}] PageTitleText");

                            if (_eventDescription != null)
                            {
                                _eventDescription.Text = string.IsNullOrEmpty(VmLive.PageTitleText) ? VmLive.EventDescription : VmLive.EventDescription + "\n" + VmLive.PageTitleText;
                            }
                        });

                _bindings.Add(pageTitleBinding);
            }
            finally
            {
                spinnerArrayAdapter?.Dispose();
            }
        }
        /// <summary>
        /// Swipe-left handler attached to every lane row; it moves to the next heat and records the
        /// same analytics event as the next button.
        /// </summary>
        private void NextMeetEventItem()
        {
            Logger.ModuleCalled(nameof(NextMeetEventItem));

            VmLive.MoveToNextHeatCommand.Execute(null);

            Analytics.TrackEvent("Live", new Dictionary<string, string> {
                { "Category", "Next button" },
                { "Next button", MeetInformationViewModel.MeetName },
            });
        }

        /// <summary>
        /// Next button handler: runs MoveToNextHeatCommand, then records an analytics event that
        /// carries the meet name.
        /// </summary>
        private void NextMeetEventItemButton_Click(object sender, EventArgs e)
        {
            Logger.ModuleCalled(nameof(NextMeetEventItemButton_Click));

            VmLive.MoveToNextHeatCommand.Execute(null);

            Analytics.TrackEvent("Live", new Dictionary<string, string> {
                { "Category", "Next button" },
                { "Next button", MeetInformationViewModel.MeetName },
            });
        }

        /// <summary>
        /// Swipe-right handler attached to every lane row; it moves to the previous heat and
        /// records the previous-button analytics event.
        /// </summary>
        private void PreviousMeetEventItem()
        {
            Logger.ModuleCalled(nameof(PreviousMeetEventItem));

            VmLive.MoveToPreviousHeatCommand.Execute(null);

            Analytics.TrackEvent("Live", new Dictionary<string, string> {
                { "Category", "Previous button" },
                { "Previous button", MeetInformationViewModel.MeetName },
            });
        }

        /// <summary>
        /// Previous button handler: runs MoveToPreviousHeatCommand, then records an analytics event
        /// that carries the meet name.
        /// </summary>
        private void PreviousMeetEventItemButton_Click(object sender, EventArgs e)
        {
            Logger.ModuleCalled(nameof(PreviousMeetEventItemButton_Click));

            VmLive.MoveToPreviousHeatCommand.Execute(null);

            Analytics.TrackEvent("Live", new Dictionary<string, string> {
                { "Category", "Previous button" },
                { "Previous button", MeetInformationViewModel.MeetName },
            });
        }

        /// <summary>
        /// Inflates the live menu and sets the estimate icon from the current toggle, so after
        /// recreation the icon matches the state restored in OnCreate: round_timer_24 when on,
        /// baseline_timer_24 when off.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            Logger.ModuleCalled(nameof(OnCreateOptionsMenu));  

            base.OnCreateOptionsMenu(menu, inflater);

            if (inflater == null || menu == null)
            {
                return;
            }

            inflater.Inflate(Resource.Menu.menu_live, menu);
            
            var sumTimeItem = menu.FindItem(Resource.Id.action_calculate_final_time);
            if (sumTimeItem != null)
            {
                sumTimeItem.SetIcon(_showEstimatedFinalTime ? Resource.Drawable.round_timer_24 : Resource.Drawable.baseline_timer_24);
            }
        }

        /// <summary>
        /// Saves the estimated-final-time toggle under the key that OnCreate reads back.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState)
        {
            Logger.ModuleCalled(nameof(OnSaveInstanceState));   

            base.OnSaveInstanceState(outState);

            if (outState == null)
            {
                return;
            }

            outState.PutBoolean("showEstimatedFinalTime", _showEstimatedFinalTime);
        }


        /// <summary>
        /// The spinner raises ItemSelected both for user picks and for SetSelection calls made by
        /// the EventDescription binding. When the flag is set the event is skipped, and the flag is
        /// cleared on every call so that only one event is suppressed.
        /// </summary>
        void LiveCollectionViewSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            Logger.ModuleCalled(nameof(LiveCollectionViewSpinner_ItemSelected));

            if (!_isUpdatingFromHub)
            {
                // Only acts while the current EventDescription matches some title. The spinner
                // position is then used directly as an index into all events of all sessions,
                // flattened in order, so the spinner titles must be in that same order. Example:
                // sessions [A: e1, e2] and [B: e3] with position 2 select e3, and SetLiveHeat is
                // called with e3's event number and heat 1.
                if (VmMeetEvents.MeetEventsTitle.FindIndex(x => x.Contains(VmLive.EventDescription, StringComparison.OrdinalIgnoreCase)) > -1)
                {
                    var meetEventItems = VmMeetEvents.MeetEvents.Sessions.SelectMany(x => x.MeetEvents).Select(y => y).ToArray();
                    VmLive.SetLiveHeat((Int32)meetEventItems[e.Position].EventNumber, 1);
                }
            }

            _isUpdatingFromHub = false;
        }

        /// <summary>
        /// Handles the estimate toggle and the race-order toggle. Any exception is reported to
        /// crash tracking and swallowed, and the base implementation is called on every path.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Logger.ModuleCalled(nameof(OnOptionsItemSelected));

            if (item == null)
            {
                return base.OnOptionsItemSelected(item);
            }

            try
            {
                int itemId = item.ItemId;

                if (itemId == Resource.Id.action_calculate_final_time)
                {
                    Analytics.TrackEvent("Live", new Dictionary<string, string> {
                        { "Category", "Estimate button" },
                        { "Estimate button", MeetInformationViewModel.MeetName },
                    });

                    // The field is flipped before the lanes update because the right-number
                    // converter in the row binder reads _showEstimatedFinalTime whenever it pushes
                    // a value.
                    _showEstimatedFinalTime = !_showEstimatedFinalTime;

                    item.SetIcon(_showEstimatedFinalTime ? Resource.Drawable.round_timer_24 : Resource.Drawable.baseline_timer_24);

                    VmLive.ShowEstimatedTime = _showEstimatedFinalTime;
                    // The new mode is pushed to the view model and every lane is asked to update
                    // so that its displayed time is recomputed.
                    VmLive.UpdateAllLanes();

                }
                else if (itemId == Resource.Id.action_order_races_toggle)
                {
                    Analytics.TrackEvent("Live", new Dictionary<string, string> {
                        { "Category", "Order button" },
                        { "Order button", MeetInformationViewModel.MeetName },
                    });

                    // After the order changes, the whole list is rebound on the main thread so the
                    // rows show the new order.
                    VmLive.ToggleRaceOrder();

                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        _raceItemAdapter?.NotifyDataSetChanged();
                    });
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Only logs the call; the search text is not used by this fragment.
        /// </summary>
        public void SetSearchText(string searchTextString)
        {
            Logger.ModuleCalled(nameof(SetSearchText));
        }

        /// <summary>
        /// Starts the view model's refresh on the thread pool without waiting, but only when the
        /// command is an IAsyncCommand and CanExecute allows it; the caller returns at once.
        /// </summary>
        public void Refresh()
        {
            if (VmLive.RefreshAsyncCommand is IAsyncCommand refreshAsyncCommand)
            {
                if (refreshAsyncCommand.CanExecute(null))
                {
                    _ = Task.Run(async () => await refreshAsyncCommand.ExecuteAsync().ConfigureAwait(true));

                }
            }
        }

        /// <summary>
        /// Called by the adapter each time a lane row is bound, whether newly created or recycled.
        /// Each view in the row is bound to the item through bindings saved on the holder. Before
        /// saving, DeleteBinding removes whatever was stored under the same key by an earlier bind,
        /// so a key only holds the binding for the current item.
        /// </summary>
        private void BindViewHolderPresentingGroupItemCollection(CachingTouchViewHolder holder, Object rawitem, int position)
        {
            // Unsubscribing before subscribing keeps a single handler per holder, so a swipe on a
            // recycled row moves the heat only once.
            holder.OnLeftSwipeCallback -= NextMeetEventItem;
            holder.OnLeftSwipeCallback += NextMeetEventItem;

            holder.OnRightSwipeCallback -= PreviousMeetEventItem;
            holder.OnRightSwipeCallback += PreviousMeetEventItem;

            var item = rawitem as PresentingLaneItem;

            if (item != null)
            {
                // Tags the row view with the lane item's UId as a string.
                holder.ItemView.Tag = item.UId.ToString();

                var layoutChangeFrame = holder.FindCachedViewById<ConstraintLayout>(2131296635);

                if (layoutChangeFrame != null)
                {
                    // When the frame's width changes to a positive value, for example after a
                    // rotation, a ready lane is flagged to restart. The progress keyframes are
                    // computed in pixels of the middle title's width, so they must be rebuilt for
                    // the new size; the LaneAnimation binding below does that.
                    layoutChangeFrame.LayoutChange += (object sender, View.LayoutChangeEventArgs e) =>
                    {
                        if (e.OldRight != e.Right)
                        {
                            if ((e.Right - e.Left) > 0)
                            {
                                if (!item.AnimationNeedsToStart)
                                {
                                    item.AnimationNeedsToStart = item.AnimationReady;
                                }
                            }
                        }
                    };
                }

                // Each lane gets its own adapter over its lap collections; each entry uses
                // view_lap_times_item and BindViewHolderPresentingLapTimes.
                var lapTimesAdapter = item.Laps.GetRecyclerAdapter(BindViewHolderPresentingLapTimes,
                    Resource.Layout.view_lap_times_item, null);

                var lapTimesRecyclerView = holder.FindCachedViewById<RecyclerView>(Resource.Id.lap_times_recycler_view);

                if (lapTimesRecyclerView != null)
                {
                    var resources = Activity.Resources;

                    // Four lap columns in portrait and eight otherwise; if the resources or
                    // configuration are null, the comparison fails and eight columns are used.
                    int columns = resources?.Configuration?.Orientation == AndroidOrientation.Portrait ? 4 : 8;

                    var layoutManager = new GridLayoutManager(Activity, columns);

                    try
                    {
                        lapTimesRecyclerView.SetLayoutManager(layoutManager);
                        lapTimesRecyclerView.SetAdapter(lapTimesAdapter);
                    }
                    finally
                    {
                        layoutManager?.Dispose();
                    }
                }

                // Team member names get their own vertical list inside the row.
                var teamAdapter = item.Team.GetRecyclerAdapter(BindViewHolderPresentingTeamNames,
                    Resource.Layout.view_team_item, null);

                var lapTeamRecyclerView = holder.FindCachedViewById<RecyclerView>(Resource.Id.lap_team_recycler_view);

                if (lapTeamRecyclerView != null)
                {
                    using (var layoutManager = new LinearLayoutManager(Activity))
                    {
                        lapTeamRecyclerView.SetLayoutManager(layoutManager);
                        lapTeamRecyclerView.SetAdapter(teamAdapter);
                    }
                }

                var laneFrame = holder.FindCachedViewById<ConstraintLayout>(Resource.Id.laneFrame);

                if (laneFrame != null)
                {
                    holder.DeleteBinding(laneFrame);
                    // Lane frame visibility follows ShowLaneIndicator: true shows it, false
                    // removes it from layout.
                    holder.SaveBinding(laneFrame, (this as Fragment).SetBinding(() => item.ShowLaneIndicator,
                            () => laneFrame.Visibility)
                        .ConvertSourceToTarget(val => val ? ViewStates.Visible : ViewStates.Gone));
                }

                var laneNumber = holder.FindCachedViewById<TextView>(Resource.Id.laneNumber);

                if (laneNumber != null)
                {
                    // As with the other text views, the binding is only made when the view's
                    // current text is non-null.
                    var laneNumberText = laneNumber.Text;

                    if (laneNumberText != null)
                    {
                        holder.DeleteBinding(laneNumber);
                        holder.SaveBinding(laneNumber, (this as Fragment).SetBinding(() => item.LaneIndicatorText, () => laneNumber.Text));
                    }
                }

                var lapIndicatorTitle = holder.FindCachedViewById<TextView>(Resource.Id.lapIndicatorTitle);

                if (lapIndicatorTitle != null)
                {
                    var lapIndicatorTitleText = lapIndicatorTitle.Text;

                    if (lapIndicatorTitleText != null)
                    {
                        holder.DeleteBinding(lapIndicatorTitle);

                        // Example: MetersSwam "50" displays "50m"; null or empty displays an empty
                        // string.
                        holder.SaveBinding(lapIndicatorTitle, (this as Fragment).SetBinding(() => item.MetersSwam,
                            () => lapIndicatorTitle.Text)
                            .ConvertSourceToTarget(val => !string.IsNullOrEmpty(val) ? val + "m" : ""));
                    }
                }

                var leftTitle = holder.FindCachedViewById<TextView>(Resource.Id.leftTitle);

                if (leftTitle != null)
                {
                    var leftTitleText = leftTitle.Text;

                    if (leftTitleText != null)
                    {
                        holder.DeleteBinding(leftTitle);
                        holder.SaveBinding(leftTitle, (this as Fragment).SetBinding(() => item.LeftTitleText,
                            () => leftTitle.Text));

                        // A string key is used because the view object key already holds this
                        // view's text binding; each view needs a separate key per bound property.
                        holder.DeleteBinding("leftTitleVisibility");
                        holder.SaveBinding("leftTitleVisibility", (this as Fragment).SetBinding(() => item.LeftTitleTextIsVisible, () => leftTitle.Visibility)
                            .ConvertSourceToTarget(val => val ? ViewStates.Visible : ViewStates.Gone));

                        var leftNumber = holder.FindCachedViewById<TextView>(Resource.Id.leftNumber);

                        if (leftNumber != null)
                        {
                            var leftNumberText = leftNumber.Text;

                            if (leftNumberText != null)
                            {
                                holder.DeleteBinding(leftNumber);
                                holder.SaveBinding(leftNumber, (this as Fragment).SetBinding(() => item.LeftDetailText, () => leftNumber.Text));

                                holder.DeleteBinding("leftNumberVisibility");
                                holder.SaveBinding("leftNumberVisibility", (this as Fragment).SetBinding(() => item.LeftDetailTextIsVisible, () => leftNumber.Visibility)
                                .ConvertSourceToTarget(val => val ? ViewStates.Visible : ViewStates.Gone));

                                var leftImage = holder.FindCachedViewById<ImageView>(Resource.Id.leftImage);

                                if (leftImage != null)
                                {
                                    holder.DeleteBinding(leftImage);

                                    holder.SaveBinding(leftImage, (this as Fragment).SetBinding(() => item.LeftImageNumber)
                                    .WhenSourceChanges(() =>
                                    {
                                        // Colours are only applied while the fragment is attached.
                                        // Values 1 to 5 choose red, green, blue, yellow or striped
                                        // squares; only blue switches both left texts to white,
                                        // the others use black. Any other value leaves the image
                                        // and text colours unchanged.
                                        if (IsAdded)
                                        {
                                            switch (item.LeftImageNumber)
                                            {
                                                case 1:
                                                    leftImage.SetImageResource(Resource.Drawable.square_red);
                                                    leftTitle.SetTextColor(Color.Black);
                                                    leftNumber.SetTextColor(Color.Black);
                                                    break;
                                                case 2:
                                                    leftImage.SetImageResource(Resource.Drawable.square_green);
                                                    leftTitle.SetTextColor(Color.Black);
                                                    leftNumber.SetTextColor(Color.Black);
                                                    break;
                                                case 3:
                                                    leftImage.SetImageResource(Resource.Drawable.square_blue);
                                                    leftTitle.SetTextColor(Color.White);
                                                    leftNumber.SetTextColor(Color.White);
                                                    break;
                                                case 4:
                                                    leftImage.SetImageResource(Resource.Drawable.square_yellow);
                                                    leftTitle.SetTextColor(Color.Black);
                                                    leftNumber.SetTextColor(Color.Black);
                                                    break;
                                                case 5:
                                                    leftImage.SetImageResource(Resource.Drawable.square_stripped);
                                                    leftTitle.SetTextColor(Color.Black);
                                                    leftNumber.SetTextColor(Color.Black);
                                                    break;
                                            }
                                        }
                                    }));

                                    holder.DeleteBinding("leftImageVisible");
                                    holder.SaveBinding("leftImageVisible", (this as Fragment).SetBinding(() => item.LeftImageIsVisible, () => leftImage.Visibility)
                                        .ConvertSourceToTarget(val => val ? ViewStates.Visible : ViewStates.Gone));
                                }
                            }
                        }
                    }
                }

                var raceMeddalImage = holder.FindCachedViewById<ImageView>(Resource.Id.raceMeddalImage);

                if (raceMeddalImage != null)
                {
                    holder.DeleteBinding(raceMeddalImage);
                    holder.SaveBinding(raceMeddalImage, (this as Fragment).SetBinding(() => item.LeftMedalImageNumber)
                        .WhenSourceChanges(() =>
                        {
                            // Applied only while attached and while the view model is visible.
                            // Values 1 to 4 pick gold, silver, bronze or diploma; 0 hides the
                            // image directly; other values change nothing. For 1 to 4 the image is
                            // not made visible here, that comes from the LeftMedalImageIsVisible
                            // binding below.
                            if (IsAdded && ((IBaseViewModel)VmLive).ViewModelIsVisible)
                            {
                                switch (item.LeftMedalImageNumber)
                                {
                                    case 1:
                                        raceMeddalImage.SetImageResource(Resource.Drawable.medal_gold);
                                        break;
                                    case 2:
                                        raceMeddalImage.SetImageResource(Resource.Drawable.medal_silver);
                                        break;
                                    case 3:
                                        raceMeddalImage.SetImageResource(Resource.Drawable.medal_bronze);
                                        break;
                                    case 4:
                                        raceMeddalImage.SetImageResource(Resource.Drawable.diploma_gold);
                                        break;

                                    case 0:
                                        raceMeddalImage.Visibility = ViewStates.Gone;
                                        break;
                                }
                            }
                        }));

                    holder.DeleteBinding("raceMeddalImageVisibility");
                    holder.SaveBinding("raceMeddalImageVisibility", (this as Fragment).SetBinding(() => item.LeftMedalImageIsVisible, () => raceMeddalImage.Visibility)
                            .ConvertSourceToTarget(val => val ? ViewStates.Visible : ViewStates.Gone));
                }

                var middleTitle = holder.FindCachedViewById<TextView>(Resource.Id.middleTitle);

                if (middleTitle != null)
                {
                    var middleTitleText = middleTitle.Text;

                    if (middleTitleText != null)
                    {
                        holder.DeleteBinding(middleTitle);
                        holder.SaveBinding(middleTitle, (this as Fragment).SetBinding(() => item.MiddleTitleText,
                            () => middleTitle.Text));

                        holder.DeleteBinding("middleTitleVisibility");
                        holder.SaveBinding("middleTitleVisibility", (this as Fragment).SetBinding(() => item.MiddleTitleTextIsVisible, () => middleTitle.Visibility)
                            .ConvertSourceToTarget(val => val ? ViewStates.Visible : ViewStates.Gone));
                    }
                }

                var middleSubTitle = holder.FindCachedViewById<TextView>(Resource.Id.middleSubTitle);

                if (middleSubTitle != null)
                {
                    var middleSubTitleText = middleSubTitle.Text;

                    if (middleSubTitleText != null)
                    {
                        holder.DeleteBinding(middleSubTitle);
                        holder.SaveBinding(middleSubTitle, (this as Fragment).SetBinding(() => item.MiddleDetailText,
                            () => middleSubTitle.Text));

                        holder.DeleteBinding("middleSubTitleVisibility");
                        holder.SaveBinding("middleSubTitleVisibility", (this as Fragment).SetBinding(() => item.MiddleDetailTextIsVisible, () => middleSubTitle.Visibility)
                            .ConvertSourceToTarget(val => val ? ViewStates.Visible : ViewStates.Gone));
                    }
                }

                var middleMiddleText = holder.FindCachedViewById<TextView>(Resource.Id.raceMeddalText);

                if (middleMiddleText != null)
                {
                    var middleMiddleTextText = middleMiddleText.Text;

                    if (middleMiddleTextText != null)
                    {
                        holder.DeleteBinding(middleMiddleText);
                        holder.SaveBinding(middleMiddleText, (this as Fragment).SetBinding(() => item.MiddleDetailMiddleText,
                            () => middleMiddleText.Text));

                        holder.DeleteBinding("middleMiddleTextVisibility");
                        holder.SaveBinding("middleMiddleTextVisibility", (this as Fragment).SetBinding(() => item.MiddleDetailMiddleTextIsVisible, () => middleMiddleText.Visibility)
                            .ConvertSourceToTarget(val => val ? ViewStates.Visible : ViewStates.Gone));
                    }
                }

                var middleRightText = holder.FindCachedViewById<TextView>(Resource.Id.middleRightText);

                // The null-conditional check covers both a missing view and a null text in one
                // condition.
                if (middleRightText?.Text != null)
                {
                    holder.DeleteBinding(middleRightText);
                    holder.SaveBinding(middleRightText, (this as Fragment).SetBinding(() => item.MiddleDetailRightText,
                        () => middleRightText.Text));

                    holder.DeleteBinding("middleRightTextVisibility");
                    holder.SaveBinding("middleRightTextVisibility", (this as Fragment).SetBinding(() => item.MiddleDetailRightTextIsVisible, () => middleRightText.Visibility)
                        .ConvertSourceToTarget(val => val ? ViewStates.Visible : ViewStates.Gone));

                    holder.DeleteBinding("middleRightTextColor");
                    // PositiveLongTime is shown in hyttConfirmRed and Positive in livetimingGreen;
                    // every other value falls back to the theme text colour, resolved through the
                    // fragment's Context.
                    holder.SaveBinding("middleRightTextColor", (this as Fragment).SetBinding(() => item.MiddleDetailRightTextColor)
                        .WhenSourceChanges(() =>
                        {
                            switch (item.MiddleDetailRightTextColor)
                            {
                                case SwimmingTimeTxtColor.PositiveLongTime:
                                    middleRightText.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.hyttConfirmRed)));
                                    break;
                                case SwimmingTimeTxtColor.Positive:
                                    middleRightText.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.livetimingGreen)));
                                    break;
                                default:
                                    middleRightText.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.textColor)));
                                    break;
                            }
                        }));
                }

                var rightImage = holder.FindCachedViewById<ImageView>(Resource.Id.rightImage);

                if (rightImage != null)
                {
                    holder.DeleteBinding(rightImage);
                    // Any change of RightImageNumber sets the same blue square while attached; the
                    // number itself does not pick the image.
                    holder.SaveBinding(rightImage, (this as Fragment).SetBinding(() => item.RightImageNumber)
                        .WhenSourceChanges(() =>
                        {
                            if (IsAdded)
                            {
                                rightImage.SetImageResource(Resource.Drawable.square_blue);
                            }
                        }));

                    holder.DeleteBinding("rightImageVisible");
                    holder.SaveBinding("rightImageVisible", (this as Fragment).SetBinding(() => item.RightImageIsVisible, () => rightImage.Visibility)
                        .ConvertSourceToTarget(val => val ? ViewStates.Visible : ViewStates.Gone));
                }

                var rightTitle = holder.FindCachedViewById<TextView>(Resource.Id.rightTitle);

                if (rightTitle?.Text != null)
                {
                    holder.DeleteBinding(rightTitle);
                    holder.SaveBinding(rightTitle, (this as Fragment).SetBinding(() => item.RightTitleText,
                        () => rightTitle.Text));

                    holder.DeleteBinding("rightTitleVisibility");
                    holder.SaveBinding("rightTitleVisibility", (this as Fragment).SetBinding(() => item.RightTitleTextIsVisible, () => rightTitle.Visibility)
                        .ConvertSourceToTarget(val => val ? ViewStates.Visible : ViewStates.Gone));
                }

                var rightNumber = holder.FindCachedViewById<TextView>(Resource.Id.rightNumber);

                if (rightNumber?.Text != null)
                {
                    holder.DeleteBinding(rightNumber);
                    holder.SaveBinding(rightNumber, (this as Fragment).SetBinding(() => item.RightDetailText,
                        () => rightNumber.Text)
                        .ConvertSourceToTarget((val) =>
                        {
                            // With estimated mode on and a positive EstimatedFinalTime, the
                            // formatted estimate replaces RightDetailText. Example: mode on with
                            // EstimatedFinalTime 0 still shows the detail text. The mode flag is
                            // read when the binding pushes a value; the flag is not itself
                            // observed.
                            return _showEstimatedFinalTime && item.EstimatedFinalTime > 0 ? item.EstimatedFinalTime.TimeStampToString() : val;
                        }));

                    holder.DeleteBinding("rightNumberVisibility");
                    holder.SaveBinding("rightNumberVisibility", (this as Fragment).SetBinding(() => item.RightDetailTextIsVisible, () => rightNumber.Visibility)
                        .ConvertSourceToTarget(val => val ? ViewStates.Visible : ViewStates.Gone));
                }

                // When LaneNeedsUpdate changes, the lane number may flash, and if the lane is no
                // longer ready for animation its progress marker is stopped and hidden.
                holder.DeleteBinding("LapTimeAnimation");
                holder.SaveBinding("LapTimeAnimation", (this as Fragment).SetBinding(() => item.LaneNeedsUpdate,
                    fireEvent: true)
                .WhenSourceChanges(() =>
                {
                    AnimateLapUpdated(holder, item);

                    if (!item.AnimationReady)
                    {
                        AnimationStop(holder, item);
                    }
                }));

                holder.DeleteBinding("LaneAnimation");
                // Starts the progress animation when requested. The flag is cleared before the
                // animation is built, so the change notification raised by that assignment
                // re-enters this handler with false and does nothing. The flag is only cleared
                // when the frame exists, so a row without it keeps the request pending.
                holder.SaveBinding("LaneAnimation", (this as Fragment).SetBinding(() => item.AnimationNeedsToStart,
                        fireEvent: true)
                    .WhenSourceChanges(() =>
                    {
                        if (item.AnimationNeedsToStart)
                        {
                            var laneItemMiddleFrameLayout = holder.FindCachedViewById<FrameLayout>(Resource.Id.lane_item_middleframeLayout);

                            if (laneItemMiddleFrameLayout != null)
                            {
                                item.AnimationNeedsToStart = false;
                                laneItemMiddleFrameLayout.ClearAnimation();
                                AnimateLaneProgress(holder, item);
                            }
                        }
                    }));

                holder.DeleteBinding("LaneAnimationFinalTimeDescription");
                // Once a lane has a final time description, the progress frame gets a zero-length,
                // zero-distance translate animation and is made invisible on the main thread, so
                // the moving marker no longer shows.
                holder.SaveBinding("LaneAnimationFinalTimeDescription", (this as Fragment).SetBinding(() => item.FinalTimeDescription,
                    fireEvent: true)
                    .WhenSourceChanges(() =>
                    {
                        if (!string.IsNullOrEmpty(item.FinalTimeDescription))
                        {
                            var firstStep = new Android.Views.Animations.TranslateAnimation(Android.Views.Animations.Dimension.RelativeToParent, 0, Android.Views.Animations.Dimension.RelativeToParent, 0, Android.Views.Animations.Dimension.RelativeToParent, 0, Android.Views.Animations.Dimension.RelativeToParent, 0)
                            {
                                Duration = 0,
                                RepeatCount = 0,
                            };

                            var laneItemMiddleFrameLayout = holder.FindCachedViewById<FrameLayout>(Resource.Id.lane_item_middleframeLayout);

                            if (laneItemMiddleFrameLayout != null)
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    laneItemMiddleFrameLayout.StartAnimation(firstStep);
                                    laneItemMiddleFrameLayout.Visibility = ViewStates.Invisible;
                                });
                            }
                        }
                    }));

                var expandedLapTimesRecyclerView = holder.FindCachedViewById<RecyclerView>(Resource.Id.lap_times_recycler_view);

                var expandedTeamRecyclerView = holder.FindCachedViewById<RecyclerView>(Resource.Id.lap_team_recycler_view);

                if(expandedLapTimesRecyclerView != null)
                {
                    // Restores the expanded state on each bind using the same rule as
                    // OnClickToggleExpand: laps show only when expanded and there are more lap
                    // entries than team entries. Example: 4 laps and 4 team members keep the lap
                    // list hidden even when expanded.
                    expandedLapTimesRecyclerView.Visibility = item.Laps.Count > item.Team.Count ? item.IsExpanded ? ViewStates.Visible : ViewStates.Gone : ViewStates.Gone;
                }

                if (expandedTeamRecyclerView != null)
                {
                    // The team list shows only when the lane is expanded and has at least one team
                    // entry.
                    expandedTeamRecyclerView.Visibility = item.Team.Count > 0 ? item.IsExpanded ? ViewStates.Visible : ViewStates.Gone : ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// Binds one team member row: name text and time text, each only when the TextView's
        /// current text is non-null.
        /// </summary>
        private void BindViewHolderPresentingTeamNames(CachingViewHolder holder, PresentingTeamNameItem item, int position)
        {
            var lapTeamTitle = holder.FindCachedViewById<TextView>(Resource.Id.view_textView_lap_team_title);

            if (lapTeamTitle?.Text != null)
            {
                holder.DeleteBinding(lapTeamTitle);
                holder.SaveBinding(lapTeamTitle, (this as Fragment).SetBinding(() => item.NameText,
                    () => lapTeamTitle.Text));
            }

            var lapTeamSubTitle = holder.FindCachedViewById<TextView>(Resource.Id.view_textView_lap_team_subTitle);

            if (lapTeamSubTitle?.Text != null)
            {
                holder.DeleteBinding(lapTeamSubTitle);
                holder.SaveBinding(lapTeamSubTitle, (this as Fragment).SetBinding(() => item.TimeText,
                    () => lapTeamSubTitle.Text));
            }
        }

        /// <summary>
        /// Each lap collection row holds its own vertical list of lap times, with a new adapter
        /// created on every bind.
        /// </summary>
        private void BindViewHolderPresentingLapTimes(CachingViewHolder holder, PresentingLapTimeItemCollection item, int position)
        {
            var lapTimesRecyclerView = holder.FindCachedViewById<RecyclerView>(Resource.Id.view_lap_times_recyclerView);

            if (lapTimesRecyclerView != null)
            {
                var lapTimesAdapter = item.GetRecyclerAdapter(BindViewHolderPresentingLapTime,
                Resource.Layout.view_lap_time_item);

                using (var layoutManager = new LinearLayoutManager(Activity))
                {
                    lapTimesRecyclerView.SetLayoutManager(layoutManager);
                    lapTimesRecyclerView.SetAdapter(lapTimesAdapter);
                }
            }
        }
        /// <summary>
        /// Binds a single lap time: text, visibility and a colour chosen from TimeTextColor.
        /// </summary>
        private void BindViewHolderPresentingLapTime(CachingViewHolder holder, PresentingLapTimeItem item, int position)
        {
            var lapTime = holder.FindCachedViewById<TextView>(Resource.Id.laneLapTimeText);

            if (lapTime?.Text != null)
            {
                holder.DeleteBinding(lapTime);
                holder.SaveBinding(lapTime, (this as Fragment).SetBinding(() => item.TimeText,
                    () => lapTime.Text));

                holder.DeleteBinding("lapTimeVisibility");
                holder.SaveBinding("lapTimeVisibility", (this as Fragment).SetBinding(() => item.TimeTextIsVisible, () => lapTime.Visibility)
                    .ConvertSourceToTarget(val => val ? ViewStates.Visible : ViewStates.Gone));

                holder.DeleteBinding("lapTimeTextColor");
                holder.SaveBinding("lapTimeTextColor", (this as Fragment).SetBinding(() => item.TimeTextColor)
                    .WhenSourceChanges(() =>
                    {
                        // Colours are applied only while the live view model is visible.
                        // PositiveLongTime is red, Positive green, Unknown the icon colour,
                        // NotSwimming the secondary text colour, ShowDsqWithCode black, and Dsq
                        // and every other value the theme text colour.
                        if (((IBaseViewModel)VmLive).ViewModelIsVisible)
                        {
                            switch (item.TimeTextColor)
                            {
                                case SwimmingTimeTxtColor.PositiveLongTime:
                                    lapTime.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.hyttConfirmRed)));
                                    break;

                                case SwimmingTimeTxtColor.Positive:
                                    lapTime.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.livetimingGreen)));
                                    break;

                                case SwimmingTimeTxtColor.Unknown:
                                    lapTime.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.iconColor)));
                                    break;

                                case SwimmingTimeTxtColor.NotSwimming:
                                    lapTime.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.textSecondaryColor)));
                                    break;

                                case SwimmingTimeTxtColor.Dsq:
                                    lapTime.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.textColor)));
                                    break;

                                case SwimmingTimeTxtColor.ShowDsqWithCode:
                                    lapTime.SetTextColor(Color.Black);
                                    break;

                                default:
                                    lapTime.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.textColor)));
                                    break;
                            }
                        }
                    }));
            }
        }

        /// <summary>
        /// Toggles the clicked lane's expanded state; only the new position and view are used.
        /// Collapsing clears the flag, plays slide_up for 2000 ms on the lap list and hides both
        /// lists. Expanding only happens when both lists are found in the row; it then applies the
        /// lap and team visibility rule and plays slide_down_2 on the lap list.
        /// </summary>
        private void OnClickToggleExpand(int oldPosition, View oldView, int newPosition, View newView)
        {
            Logger.ModuleCalled(nameof(OnClickToggleExpand));

            var recyclerview_lap = (RecyclerView)newView.FindViewById(Resource.Id.lap_times_recycler_view);
            var recyclerview_team = (RecyclerView)newView.FindViewById(Resource.Id.lap_team_recycler_view);

            if (VmLive.PresentingLanes[newPosition].IsExpanded)
            {
                VmLive.PresentingLanes[newPosition].IsExpanded = false;

                var animation = Android.Views.Animations.AnimationUtils.LoadAnimation(Activity, Resource.Animation.slide_up);

                if (animation != null)
                {
                    animation.Reset();
                    animation.Duration = 2000;

                    if (recyclerview_lap != null)
                    {
                        recyclerview_lap.ClearAnimation();
                        recyclerview_lap.StartAnimation(animation);
                    }
                }

                if (recyclerview_lap != null)
                {
                    recyclerview_lap.Visibility = ViewStates.Gone;
                }

                if (recyclerview_team != null)
                {
                    recyclerview_team.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                if (recyclerview_lap != null && recyclerview_team != null)
                {
                    VmLive.PresentingLanes[newPosition].IsExpanded = true;

                    // Same rule as the row binder: laps show only when there are more of them than
                    // team entries, and the team list shows when it has any entries.
                    recyclerview_lap.Visibility = VmLive.PresentingLanes[newPosition].Laps.Count > VmLive.PresentingLanes[newPosition].Team.Count ? ViewStates.Visible : ViewStates.Gone;
                    recyclerview_team.Visibility = VmLive.PresentingLanes[newPosition].Team.Count > 0 ? ViewStates.Visible : ViewStates.Gone;

                    var animation = Android.Views.Animations.AnimationUtils.LoadAnimation(Activity, Resource.Animation.slide_down_2);

                    if (animation != null)
                    {
                        animation.Reset();

                        recyclerview_lap.ClearAnimation();
                        recyclerview_lap.StartAnimation(animation);
                    }
                }
            }
        }


        /// <summary>
        /// Plays the LapTimeUpdated animator on the lane number once per update: it only runs when
        /// LaneUpdateAnimated is set and the fragment has an activity. The flag is cleared after
        /// the animator is loaded, so later rebinds do not flash again.
        /// </summary>
        private void AnimateLapUpdated(CachingTouchViewHolder holder, PresentingLaneItem item)
        {
            Logger.ModuleCalled(nameof(AnimateLapUpdated));

            if (item.LaneUpdateAnimated && Activity != null)
            {
                var laneNumber = holder.FindCachedViewById<TextView>(Resource.Id.laneNumber);

                var anim = AnimatorInflater.LoadAnimator(Activity, Resource.Animation.LapTimeUpdated);

                if (anim != null)
                {
                    anim.SetTarget(laneNumber);

                    // The animator is started on the main thread because this can be reached from
                    // binding callbacks.
                    MainThread.BeginInvokeOnMainThread(anim.Start);

                    item.LaneUpdateAnimated = false;
                }
            }
        }
        /// <summary>
        /// Moves the lane's middle frame along the width of the middle title with one keyframe per
        /// entry of AnimationDurationArray. Each keyframe's fraction is that entry divided by the
        /// largest entry, so the largest maps to 1. The first position is ElapsedLapPercent and
        /// later ones alternate between full width and zero, starting from FirstEndPointFactor.
        /// Example: elapsed 0.25, factor 1, four durations and width 400 give x values 100, 400, 0,
        /// 400.
        /// </summary>
        private void AnimateLaneProgress(CachingTouchViewHolder holder, PresentingLaneItem item)
        {
            Logger.ModuleWithStringCalled($"Lane: {item.LaneIndicatorText}, Ready: {item.AnimationReady}", nameof(AnimateLaneProgress));

            try
            {
                var laneItemMiddleFrameLayout = holder.FindCachedViewById<FrameLayout>(Resource.Id.lane_item_middleframeLayout);

                if (item.AnimationReady && laneItemMiddleFrameLayout != null)
                {
                    var elapsedLapPercent = item.ElapsedLapPercent;
                    var factor = item.FirstEndPointFactor;
                    var finishHit = item.SecondEndPointFactor;
                    var durationArray = item.AnimationDurationArray;
                    float[] atXArray = new float[durationArray.Count];
                    float[] atYArray = new float[durationArray.Count];

                    var whichStep = factor;

                    List<Keyframe> keyframes = new List<Keyframe>();

                    TextView middleTitleTextView = holder.FindCachedViewById<TextView>(Resource.Id.middleTitle);

                    if (middleTitleTextView != null)
                    {
                        for (int i = 0; i < durationArray.Count; ++i)
                        {
                            atXArray[i] = durationArray[i] / durationArray.Max();

                            if (i == 0)
                            {
                                atYArray[i] = 1 * elapsedLapPercent;
                            }
                            else
                            {
                                atYArray[i] = 1 * whichStep;

                                // Flips between 0 and 1 after every keyframe except the first,
                                // producing the back-and-forth pattern of positions.
                                whichStep = whichStep == 0 ? (byte)1 : (byte)0;
                            }

                            var keyframe = Keyframe.OfFloat(atXArray[i], atYArray[i] * middleTitleTextView.Width);

                            if (keyframe != null)
                            {
                                keyframes.Add(keyframe);
                            }
                        }
                    }

                    var colorFrameLayout = holder.FindCachedViewById<FrameLayout>(Resource.Id.laneStroke);

                    var colorAnimator = new AnimatorSet();

                    // With more than two durations, the colour animator runs for one chosen
                    // duration. Example: 1 pressure plate gives index 2 minus
                    // SecondEndPointFactor; 2 plates give index 1 - 0 = 1; 0 plates give 2 minus
                    // SecondEndPointFactor. With two or fewer durations it runs for the largest
                    // one.
                    if (durationArray.Count > 2)
                    {
                        var firstPartColor = item.PressurePlates > 0 ? 2 / item.PressurePlates : 2;
                        var secondPartColor = item.PressurePlates >= 2 ? 0 : finishHit;

                        var index = firstPartColor - secondPartColor;

                        colorAnimator.SetDuration((long)durationArray[index]);
                    }
                    else
                    {
                        colorAnimator.SetDuration((long)durationArray.Max());
                    }

                    // The stroke stays red from fraction 0 to 0.9999 and switches to blue only at
                    // the very end of the colour animation.
                    var redStartKeyframe = Keyframe.OfInt(0, Color.Argb(255, 255, 0, 0));
                    var redEndKeyframe = Keyframe.OfInt(0.9999f, Color.Argb(255, 255, 0, 0));
                    var blueKeyframe = Keyframe.OfInt(1, Color.Argb(255, 0, 0, 255));

                    if (redStartKeyframe != null && redEndKeyframe != null && blueKeyframe != null)
                    {
                        var colorAlphaHolder = PropertyValuesHolder.OfKeyframe("backgroundColor", redStartKeyframe, redEndKeyframe, blueKeyframe);

                        if (colorAlphaHolder != null)
                        {
                            var colorBarCompareProgress = ObjectAnimator.OfPropertyValuesHolder(colorFrameLayout, colorAlphaHolder);

                            colorAnimator.Play(colorBarCompareProgress);
                        }

                        var laneAnimator = new AnimatorSet();

                        // Any animator still running for this lane is cancelled and removed first.
                        // Otherwise the old one would keep moving the same view, and the Add calls
                        // below would throw on the duplicate key.
                        if (_laneAnimatorSet.TryGetValue(item.LaneIndicatorText, out AnimatorSet runningLaneAnimator))
                        {
                            runningLaneAnimator.Cancel();

                            _laneAnimatorSet.Remove(item.LaneIndicatorText);
                        }

                        if (_colorAnimatorSet.TryGetValue(item.LaneIndicatorText, out AnimatorSet runningColorAnimator))
                        {
                            runningColorAnimator.Cancel();

                            _colorAnimatorSet.Remove(item.LaneIndicatorText);
                        }

                        var laneProgressAlphaHolder = PropertyValuesHolder.OfKeyframe("x", keyframes.ToArray());

                        if (laneProgressAlphaHolder != null)
                        {
                            var laneBarComparePathProgress = ObjectAnimator.OfPropertyValuesHolder(laneItemMiddleFrameLayout, laneProgressAlphaHolder);
                            // The progress animation lasts the largest duration, and with a linear
                            // interpolator the keyframe fractions map directly onto elapsed time.
                            laneAnimator.SetDuration((long)durationArray.Max());
                            var linearInterpolator = new Android.Views.Animations.LinearInterpolator();
                            laneAnimator.SetInterpolator(linearInterpolator);
                            laneAnimator.AnimationEnd += (sender, e) => Logger.ModuleWithStringCalled($"Ending Animation for lane: {item.LaneIndicatorText}", nameof(AnimateLaneProgress));

                            laneAnimator.Play(laneBarComparePathProgress);

                            _laneAnimatorSet.Add(item.LaneIndicatorText, laneAnimator);
                            _colorAnimatorSet.Add(item.LaneIndicatorText, colorAnimator);

                            // Both animators start together on the main thread and are also added
                            // to the shared list, so pause, hide and collection changes can cancel
                            // them in one pass.
                            MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    laneItemMiddleFrameLayout.Visibility = ViewStates.Visible;
                                    laneAnimator.Start();
                                    colorAnimator.Start();

                                    animatorSets.Add(laneAnimator);
                                    animatorSets.Add(colorAnimator);
                                }
                            );
                        }
                    }

                }
                else if (laneItemMiddleFrameLayout != null)
                {
                    // Reached when the lane is not ready but the frame exists: any view animation
                    // is cleared and the frame is removed from layout on the main thread.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        laneItemMiddleFrameLayout.ClearAnimation();

                        if (!item.AnimationReady && laneItemMiddleFrameLayout.Visibility != ViewStates.Gone)
                        {
                            laneItemMiddleFrameLayout.Visibility = ViewStates.Gone;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Any failure while building the animation is reported and swallowed, so one bad
                // lane does not break binding of the other rows.
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Runs on the main thread: hides the lane's progress frame and cancels and removes its
        /// entries in both per-lane animator dictionaries.
        /// </summary>
        private void AnimationStop(CachingTouchViewHolder holder, PresentingLaneItem item)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Logger.ModuleWithStringCalled("Stopping animation for lane: " + item.LaneIndicatorText, nameof(AnimationStop));

                var laneItemMiddleFrameLayout = holder.FindCachedViewById<FrameLayout>(Resource.Id.lane_item_middleframeLayout);
                if (laneItemMiddleFrameLayout != null)
                {
                    laneItemMiddleFrameLayout.ClearAnimation();

                    laneItemMiddleFrameLayout.Visibility = ViewStates.Gone;
                }

                if (_laneAnimatorSet.TryGetValue(item.LaneIndicatorText, out AnimatorSet runningLaneAnimator))
                {
                    runningLaneAnimator.Cancel();

                    _laneAnimatorSet.Remove(item.LaneIndicatorText);
                }

                if (_colorAnimatorSet.TryGetValue(item.LaneIndicatorText, out AnimatorSet runningColorAnimator))
                {
                    runningColorAnimator.Cancel();

                    _colorAnimatorSet.Remove(item.LaneIndicatorText);
                }
            });
        }

        /// <summary>
        /// Rebuilds the placeholder rows only when asked to show and the fragment is added and not
        /// hidden; in every other case the placeholder is emptied and hidden, including a show
        /// request while hidden. Failures are logged as warnings and do not propagate.
        /// </summary>
        private void ShowSkeleton(bool show)
        {
            try
            {
                if (show && !IsHidden && IsAdded && SkeletonLayout != null)
                {
                    // Clear and add skeleton items based on lanes count
                    SkeletonLayout.RemoveAllViews();

                    // One placeholder row per lane, capped at eight. Example: 10 lanes give 8
                    // rows, 6 lanes give 6, and 0 lanes give none while the container is still
                    // made visible.
                    for (int i = 0; i < MeetInformationViewModel.NumberOfLanes && i < 8; i++)
                    {
                        var skeletonItem = (ViewGroup)LayoutInflater.Inflate(Resource.Layout.view_skeleton_lane_item, null);

                        {
                            // Each placeholder part whose background is an AnimationDrawable gets
                            // a 10 ms enter fade and a 5000 ms exit fade before its animation
                            // starts; parts with other backgrounds are left static.
                            if (skeletonItem?.FindViewById<TextView>(Resource.Id.skeleton_lane_indicator)?.Background is AnimationDrawable laneIndicatorAnimation)
                            {
                                laneIndicatorAnimation.SetEnterFadeDuration(10);
                                laneIndicatorAnimation.SetExitFadeDuration(5000);
                                laneIndicatorAnimation.Start();
                            }

                            if (skeletonItem?.FindViewById<ImageView>(Resource.Id.skeleton_left_image)?.Background is AnimationDrawable leftImageAnimation)
                            {
                                leftImageAnimation.SetEnterFadeDuration(10);
                                leftImageAnimation.SetExitFadeDuration(5000);
                                leftImageAnimation.Start();
                            }

                            if (skeletonItem?.FindViewById<TextView>(Resource.Id.skeleton_middle_time)?.Background is AnimationDrawable middleTimeAnimation)
                            {
                                middleTimeAnimation.SetEnterFadeDuration(10);
                                middleTimeAnimation.SetExitFadeDuration(5000);
                                middleTimeAnimation.Start();
                            }

                            if (skeletonItem?.FindViewById<TextView>(Resource.Id.skeleton_middle_lap)?.Background is AnimationDrawable middleLapAnimation)
                            {
                                middleLapAnimation.SetEnterFadeDuration(10);
                                middleLapAnimation.SetExitFadeDuration(5000);
                                middleLapAnimation.Start();
                            }

                            if (skeletonItem?.FindViewById<TextView>(Resource.Id.skeleton_meter_swamed)?.Background is AnimationDrawable meterSwamAnimation)
                            {
                                meterSwamAnimation.SetEnterFadeDuration(10);
                                meterSwamAnimation.SetExitFadeDuration(5000);
                                meterSwamAnimation.Start();
                            }

                            if (skeletonItem?.FindViewById<TextView>(Resource.Id.skeleton_middle_time2)?.Background is AnimationDrawable middleTime2Animation)
                            {
                                middleTime2Animation.SetEnterFadeDuration(10);
                                middleTime2Animation.SetExitFadeDuration(5000);
                                middleTime2Animation.Start();
                            }

                            if (skeletonItem?.FindViewById<ImageView>(Resource.Id.skeleton_right_image)?.Background is AnimationDrawable rightImageAnimation)
                            {
                                rightImageAnimation.SetEnterFadeDuration(10);
                                rightImageAnimation.SetExitFadeDuration(5000);
                                rightImageAnimation.Start();
                            }
                        }

                        // Rows are added after RemoveAllViews has cleared the container, so
                        // repeated calls never stack duplicate placeholders.
                        SkeletonLayout.AddView(skeletonItem);
                    }

                    SkeletonLayout.Visibility = ViewStates.Visible;
                }
                else if (SkeletonLayout != null)
                {
                    // Removing the views as well as hiding the container also drops the
                    // placeholder rows and the animations started on their backgrounds.
                    SkeletonLayout.RemoveAllViews();
                    SkeletonLayout.Visibility = ViewStates.Gone;
                }
            }
            catch (Exception ex)
            {
                Logger.WarningException(ex);
            }
        }
    }
}
