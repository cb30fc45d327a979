/*
 * Shows the races of one meet event as a flat, mixed-type RecyclerView list fed by the event-races
 * view model's PresentingFlatCollection. The event to show can come from several places: the
 * creation or saved-state bundle, SetMeetAndMeetEvent, or the header row's spinner, previous/next
 * buttons and row swipes. Each of these ends by assigning the view model's RaceId. The options
 * menu runs the view model's sort commands, and a SortOrder property change repaints the menu
 * icons. A pull to refresh reloads meet events and then races, and collection changes redraw the
 * whole adapter on the main thread until OnDestroyView tears the bindings and subscriptions down.
 */
#nullable enable

using System;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.CardView.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using GalaSoft.MvvmLight.Helpers;
using LivetimingHub;
using LivetimingHub.Helpers;
using LivetimingHub.Models;
using LivetimingHub.ViewModels;
using LivetimingMedleyReader.Droid.Adapters;
using LivetimingMedleyReader.Droid.Helpers;
using LivetimingMedleyReader.Droid.ViewInit;
using Microsoft.AppCenter.Analytics;
using Microsoft.Extensions.Logging;
using MvvmHelpers;
using System.ComponentModel;
using System.Text.Json;
using System.Threading.Tasks;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Essentials;
using Binding = GalaSoft.MvvmLight.Helpers.Binding;

namespace LivetimingMedleyReader.Droid.Fragments
{
    /// <summary>
    /// Fragment that binds the event-races and meet-events view models to a pull-to-refresh list.
    /// Its public methods let a host switch the shown event, change the sort order or start a
    /// refresh.
    /// </summary>
    public class EventRacesFragment : Fragment, ISupportFragment
    {
        /// <summary>
        /// Resolved from the application service provider when the instance is constructed, so it
        /// is already set before OnCreate and the other lifecycle calls that log through it.
        /// </summary>
        private readonly Microsoft.Extensions.Logging.ILogger<EventRacesFragment> Logger =
            StartUp.ServiceProvider.GetService(typeof(Microsoft.Extensions.Logging.ILogger<EventRacesFragment>)) as Microsoft.Extensions.Logging.ILogger<EventRacesFragment>;

        /// <summary>
        /// MVVM Light bindings that belong to the current view. OnDestroyView detaches and clears
        /// them so a recreated view does not keep bindings to the old widgets.
        /// </summary>
        private readonly List<Binding> Bindings = new List<Binding>();
        /// <summary>
        /// Holds the collection-changed subscription of the current view. OnDestroyView calls Clear
        /// rather than Dispose, so the same container can take the subscription made by the next
        /// OnViewCreated.
        /// </summary>
        private readonly System.Reactive.Disposables.CompositeDisposable _subscriptions = new();
        /// <summary>
        /// Created in OnViewCreated and null before that, which is why the other handlers reach it
        /// through null checks.
        /// </summary>
        private ObservableMulticlassRecyclerAdapter<ObservableObject, CachingTouchViewHolder> PresentingAdapter;
        /// <summary>
        /// The three menu item fields stay null until OnCreateOptionsMenu inflates the menu.
        /// SetSortIcon uses null-conditional calls, so icon updates that come earlier do nothing.
        /// </summary>
        private IMenuItem _sortByClassMenuItem;
        private IMenuItem _sortByHeatMenuItem;
        private IMenuItem _sortByRankMenuItem;

        /// <summary>
        /// The event currently shown. It starts as a default instance and is replaced by the
        /// bundle, SetMeetAndMeetEvent, navigation or the spinner. OnSaveInstanceState writes it
        /// out so a recreated fragment can restore it.
        /// </summary>
        private MeetEventItem _meetEvent = new MeetEventItem();

        /// <summary>
        /// Resolved once per fragment instance. Its RaceId, SortOrder, busy flag and commands drive
        /// everything the list shows.
        /// </summary>
        private IEventRacesViewModel VmEventRaces { get; }
            = StartUp.ServiceProvider.GetService(typeof(IEventRacesViewModel)) as IEventRacesViewModel;

        /// <summary>
        /// Supplies the list of meet events, their titles and the previous/next lookups used for
        /// navigation.
        /// </summary>
        private IMeetEventsViewModel VmMeetEvents
            = StartUp.ServiceProvider.GetService(typeof(IMeetEventsViewModel)) as IMeetEventsViewModel;

        /// <summary>
        /// Resolved from a different service provider on every access. The meet name it returns is
        /// used only in analytics events.
        /// </summary>
        private static IMeetInformationViewModel MeetInformationViewModel
            => LivetimingHub.ServicesConfiguration.ServiceProvider.GetService(typeof(IMeetInformationViewModel)) as IMeetInformationViewModel;

        /// <summary>
        /// Restores the shown event and the sort order from the JSON strings that
        /// OnSaveInstanceState writes, using the same camel-case options. A null bundle returns
        /// before RaceId is touched.
        /// </summary>
        private void ParseBundle(Bundle bundle)
        {
            Logger.ModuleCalled();

            if (bundle == null)
            {
                return;
            }

            if (bundle.ContainsKey("_meetEvent"))
            {
                _meetEvent = JsonSerializer.Deserialize<MeetEventItem>(bundle.GetString("_meetEvent") ?? string.Empty,
                    new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
            }

            // Runs whenever a bundle exists, even one without "_meetEvent". In that case RaceId
            // takes the number of whatever _meetEvent already holds.
            VmEventRaces.RaceId = _meetEvent.EventNumber;

            if (bundle.ContainsKey("_sortOrder"))
            {
                VmEventRaces.SortOrder = JsonSerializer.Deserialize<LivetimingHub.SortType>(bundle.GetString("_sortOrder") ?? string.Empty,
                    new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
            }
        }

        /// <summary>
        /// Turns on the options menu so OnCreateOptionsMenu is called. It then restores state,
        /// preferring the saved bundle over Arguments: after recreation, an event chosen later by
        /// spinner or swipe wins over the one the fragment was first opened with.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            Logger.ModuleCalled();
            base.OnCreate(savedInstanceState);

            Logger.LogDebug($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}]  OnCreateView");

            HasOptionsMenu = true;

            ParseBundle(savedInstanceState ?? Arguments);
        }

        /// <summary>
        /// Inflates the layout with attachToRoot false, because the fragment manager attaches the
        /// returned view itself. A null inflater yields no view.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Logger.ModuleCalled();

            if (inflater == null)
            {
                return null;
            }

            var view = inflater.Inflate(Resource.Layout.view_eventraces, container, false);
            return view;
        }

        /// <summary>
        /// Builds the list adapter first, then wires the refresher, the recycler view and the
        /// subscriptions. If either widget is missing, the method returns after creating the
        /// adapter but before any binding or subscription is made.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            Logger.ModuleCalled();

            if (view == null)
            {
                return;
            }

            // The type array and the layout array are paired by index: PresentingItem uses the
            // header layout, PresentingItemCollection the group layout and PresentingLaneItem the
            // lane layout. Binding goes through BindViewHolderPresentingFlatItem, and row clicks
            // go to OnClickToggleExpand.
            PresentingAdapter = VmEventRaces.PresentingFlatCollection.GetObservableMulticlassRecyclerAdapter(
                BindViewHolderPresentingFlatItem,
                new[]
                {
                    typeof(PresentingItem),
                    typeof(PresentingItemCollection),
                    typeof(PresentingLaneItem)
                },
                new[]
                {
                    Resource.Layout.listview_presentationheader,
                    Resource.Layout.listview_presentationgroup,
                    Resource.Layout.listview_presentationlane
                },
                OnClickToggleExpand);

            var _refresher = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swiperefresher_presentation);

            if (_refresher == null)
            {
                return;
            }

            _refresher.SetColorSchemeResources(Resource.Color.androidx_primary,
                Resource.Color.androidx_primary_text,
                Resource.Color.androidx_secondary_text,
                Resource.Color.androidx_bright_foreground_material_light);

            var presentationRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.presentation_recyclerview);

            if (presentationRecyclerView == null)
            {
                return;
            }

            // Two-way binding between the view model's busy flag and the refresher's Refreshing
            // state, so the spinner follows the view model while it works.
            var refreshingBinding = new Binding<bool, bool>(VmEventRaces, () => VmEventRaces.UiViewModelIsBussy,
                _refresher, () => _refresher.Refreshing, BindingMode.TwoWay);
            Bindings.Add(refreshingBinding);

            using var layoutManager = new LinearLayoutManager(Activity);
            presentationRecyclerView.SetLayoutManager(layoutManager);
            presentationRecyclerView.SetAdapter(PresentingAdapter);

            // On a pull, runs only when both refresh commands can execute. The races refresh
            // starts after the meet-events refresh has completed, and ConfigureAwait(true) resumes
            // each step on the captured context.
            Observable.FromEventPattern(
                    x => _refresher.Refresh += x,
                    x => _refresher.Refresh -= x)
                .Subscribe(async _ =>
                {
                    if (VmMeetEvents.RefreshAsyncCommand.CanExecute(null)
                        && VmEventRaces.RefreshAsyncCommand.CanExecute(null))
                    {
                        await VmMeetEvents.RefreshAsyncCommand.ExecuteAsync().ConfigureAwait(true);
                        await VmEventRaces.RefreshAsyncCommand.ExecuteAsync().ConfigureAwait(true);
                    }
                });

            // Watches the presented collection for changes. Add, Remove and Reset redraw the whole
            // list; Replace and Move cause no redraw here. The redraw is posted to the main thread
            // because Refresh runs the reload on a thread-pool task.
            _subscriptions.Add(Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                            x => VmEventRaces.PresentingFlatCollection.CollectionChanged += x,
                            x => VmEventRaces.PresentingFlatCollection.CollectionChanged -= x)
                        .Subscribe(ev =>
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                if (ev.EventArgs.Action == NotifyCollectionChangedAction.Remove
                                    || ev.EventArgs.Action == NotifyCollectionChangedAction.Reset
                                    || ev.EventArgs.Action == NotifyCollectionChangedAction.Add)
                                {
                                    PresentingAdapter?.NotifyDataSetChanged();
                                }
                            });
                        }));
        }

        /// <summary>
        /// Runs Refresh and then records a "Race" analytics event tagged with the current meet
        /// name.
        /// </summary>
        private void OnRefreshPulled(object sender, EventArgs e)
        {
            Logger.ModuleCalled();
            Refresh();
            Analytics.TrackEvent("Race", new System.Collections.Generic.Dictionary<string, string>
            {
                { "Category", "Refresh pulled" },
                { "Refresh pulled", MeetInformationViewModel.MeetName },
            });
        }

        /// <summary>
        /// Show and hide transactions call this instead of OnPause/OnResume. Hiding detaches the
        /// PropertyChanged handler and signals disappearance. Showing only signals appearance; the
        /// handler is attached again in OnCreateOptionsMenu.
        /// </summary>
        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            if (hidden)
            {
                VmEventRaces.PropertyChanged -= VmEventRaces_PropertyChanged;
                VmEventRaces.ViewModelDidDisappear();
            }
            else
            {
                VmEventRaces.ViewModelDidAppear();
            }
        }

        /// <summary>
        /// Signals appearance each time the fragment resumes.
        /// </summary>
        public override void OnResume()
        {
            Logger.ModuleCalled();

            base.OnResume();

            VmEventRaces.ViewModelDidAppear();
        }

        /// <summary>
        /// Detaches the sort-icon handler and signals disappearance. The handler comes back only
        /// when OnCreateOptionsMenu runs again.
        /// </summary>
        public override void OnPause()
        {
            Logger.ModuleCalled();

            base.OnPause();

            VmEventRaces.PropertyChanged -= VmEventRaces_PropertyChanged;
            VmEventRaces.ViewModelDidDisappear();
        }

        public override void OnDestroyView()
        {
            Logger.ModuleCalled();

            base.OnDestroyView();

            // The view bindings and the list's subscription end once the view is gone.
            Bindings.ForEach(x => x.Detach());
            Bindings.Clear();
            // Clear disposes the collection-changed subscription and keeps the container usable
            // for the next view.
            _subscriptions.Clear();
        }

        /// <summary>
        /// Writes the two keys that ParseBundle reads, as camel-case JSON. A null bundle is left
        /// untouched.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState)
        {
            Logger.ModuleCalled();

            base.OnSaveInstanceState(outState);

            if (outState == null)
            {
                return;
            }

            outState.PutString("_meetEvent", JsonSerializer.Serialize(_meetEvent,
                new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase }));

            outState.PutString("_sortOrder", JsonSerializer.Serialize(VmEventRaces.SortOrder,
                new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase }));
        }

        /// <summary>
        /// Android calls this only when the activity handles configuration changes itself, so the
        /// fragment is not recreated. The full redraw re-runs lane binding, which picks 4 or 8
        /// lap-grid columns for the new orientation.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            Logger.ModuleCalled();

            base.OnConfigurationChanged(newConfig);

            if (PresentingAdapter != null)
            {
                MainThread.BeginInvokeOnMainThread(PresentingAdapter.NotifyDataSetChanged);
            }
        }

        /// <summary>
        /// While the view model is busy, the selection is consumed as unhandled (false) and base is
        /// not called. Otherwise each sort item acts as a toggle between its own order and Auto.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Logger.ModuleCalled();

            if (item == null)
            {
                return base.OnOptionsItemSelected(item);
            }

            if (VmEventRaces.UiViewModelIsBussy)
            {
                return false;
            }

            switch (item.ItemId)
            {
                // Race item: when the order is Rank it goes back to Auto; for any other order it
                // sorts by class.
                case Resource.Id.meny_eventraces_race:
                    if (VmEventRaces.SortOrder == LivetimingHub.SortType.Rank)
                    {
                        SortByAuto();
                        return base.OnOptionsItemSelected(item);
                    }

                    SortByClass();
                    return base.OnOptionsItemSelected(item);

                // Rank item: when the order is Race it goes back to Auto; for any other order it
                // sorts by race.
                case Resource.Id.meny_eventraces_rank:
                    if (VmEventRaces.SortOrder == LivetimingHub.SortType.Race)
                    {
                        SortByAuto();
                        return base.OnOptionsItemSelected(item);
                    }

                    SortByRace();
                    return base.OnOptionsItemSelected(item);

                // Heat item: when the order is already Heat it goes back to Auto; otherwise it
                // sorts by heat.
                case Resource.Id.meny_eventraces_heat:
                    if (VmEventRaces.SortOrder == LivetimingHub.SortType.Heat)
                    {
                        SortByAuto();
                        return base.OnOptionsItemSelected(item);
                    }

                    SortByHeat();
                    return base.OnOptionsItemSelected(item);

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// Can run several times in the fragment's life, such as after being shown again. It
        /// removes the handler before adding it, so the view model never holds the same handler
        /// twice. It then paints the icons for the current order.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            Logger.ModuleCalled();

            if (menu == null || inflater == null)
            {
                return;
            }

            inflater.Inflate(Resource.Menu.menu_eventraces, menu);
            base.OnCreateOptionsMenu(menu, inflater);

            _sortByRankMenuItem = menu.FindItem(Resource.Id.meny_eventraces_rank);
            _sortByHeatMenuItem = menu.FindItem(Resource.Id.meny_eventraces_heat);
            _sortByClassMenuItem = menu.FindItem(Resource.Id.meny_eventraces_race);

            VmEventRaces.PropertyChanged -= VmEventRaces_PropertyChanged;
            VmEventRaces.PropertyChanged += VmEventRaces_PropertyChanged;

            SetSortIcon(VmEventRaces.SortOrder);
        }

        /// <summary>
        /// Posted to the main thread because SortOrder changes can be raised off it. Each known
        /// order sets all three icons. An unknown value leaves the icons as they were.
        /// </summary>
        private void SetSortIcon(LivetimingHub.SortType sortType)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                switch (sortType)
                {
                    case LivetimingHub.SortType.Rank:
                        _sortByHeatMenuItem?.SetIcon(Resource.Drawable.visibility_white_24dp);
                        _sortByRankMenuItem?.SetIcon(Resource.Drawable.font_vertical_24dp);
                        _sortByClassMenuItem?.SetIcon(Resource.Drawable.filter_remove_outline_24dp);
                        break;

                    case LivetimingHub.SortType.Heat:
                        _sortByHeatMenuItem?.SetIcon(Resource.Drawable.visibility_off_24dp);
                        _sortByRankMenuItem?.SetIcon(Resource.Drawable.font_vertical_24dp);
                        _sortByClassMenuItem?.SetIcon(Resource.Drawable.filter_outline_24dp);

                        break;

                    case LivetimingHub.SortType.Race:
                        _sortByHeatMenuItem?.SetIcon(Resource.Drawable.visibility_white_24dp);
                        _sortByRankMenuItem?.SetIcon(Resource.Drawable.sort_numeric_24dp);
                        _sortByClassMenuItem?.SetIcon(Resource.Drawable.filter_outline_24dp);
                        break;

                    case LivetimingHub.SortType.Auto:
                        _sortByHeatMenuItem?.SetIcon(Resource.Drawable.visibility_white_24dp);
                        _sortByRankMenuItem?.SetIcon(Resource.Drawable.font_vertical_24dp);
                        _sortByClassMenuItem?.SetIcon(Resource.Drawable.filter_outline_24dp);
                        break;

                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// Repaints the sort icons only for SortOrder changes, but logs the name of every changed
        /// property.
        /// </summary>
        private void VmEventRaces_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IEventRacesViewModel.SortOrder))
            {
                SetSortIcon(VmEventRaces.SortOrder);
            }

            Logger.LogInformation(e.PropertyName);
        }

        /// <summary>
        /// The four sort methods start their command without awaiting it, so completion and errors
        /// are not observed here. The icon update arrives later through the SortOrder change.
        /// </summary>
        public void SortByAuto()
        {
            Logger.ModuleCalled();

            VmEventRaces.SortByAutoAsyncCommand.ExecuteAsync();
        }

        public void SortByHeat()
        {
            Logger.ModuleCalled();

            VmEventRaces.SortByHeatAsyncCommand.ExecuteAsync();
        }

        public void SortByClass()
        {
            Logger.ModuleCalled();

            VmEventRaces.SortByClassAsyncCommand.ExecuteAsync();
        }

        public void SortByRace()
        {
            Logger.ModuleCalled();

            VmEventRaces.SortByRaceAsyncCommand.ExecuteAsync();
        }

        /// <summary>
        /// A null item is ignored, so a navigation lookup that returns null leaves the current
        /// event and RaceId unchanged. Assigning RaceId is the only step here that points the view
        /// model at the new event.
        /// </summary>
        public void SetMeetAndMeetEvent(MeetEventItem meetEvent)
        {
            Logger.ModuleCalled();

            if (meetEvent != null)
            {
                _meetEvent = meetEvent;
                VmEventRaces.RaceId = meetEvent.EventNumber;
            }
        }

        public void SetSearchText(string searchTextString)
        {
            Logger.ModuleCalled();
        }

        /// <summary>
        /// Returns at once if the command cannot run. Otherwise it starts the refresh on a
        /// thread-pool task without waiting, and records the analytics event as soon as the refresh
        /// has started.
        /// </summary>
        public void Refresh()
        {
            Logger.ModuleCalled();

            if (!VmEventRaces.RefreshAsyncCommand.CanExecute(null))
            {
                return;
            }

            Task.Run(async () =>
                await VmEventRaces.RefreshAsyncCommand.ExecuteAsync()
                    .ConfigureAwait(true));

            Analytics.TrackEvent("Race", new System.Collections.Generic.Dictionary<string, string>
            {
                { "Category", "Refresh pulled" },
                { "Refresh pulled", MeetInformationViewModel.MeetName },
            });
        }

        #region HOLDER BINDING
        /// <summary>
        /// View holders are reused, so this runs many times for each holder. Removing a handler
        /// before adding it keeps exactly one swipe handler of each kind per holder: a left swipe
        /// moves to the next event and a right swipe to the previous one. Dispatch matches exact
        /// runtime types, so a subclass of a listed type gets no further binding.
        /// </summary>
        private void BindViewHolderPresentingFlatItem(
            CachingTouchViewHolder holder, ObservableObject item, int position)
        {
            holder.OnLeftSwipeCallback -= NextMeetEventItem;
            holder.OnLeftSwipeCallback += NextMeetEventItem;

            holder.OnRightSwipeCallback -= PreviousMeetEventItem;
            holder.OnRightSwipeCallback += PreviousMeetEventItem;

            if (item.GetType() == typeof(PresentingItem))
            {
                BindViewHolderPresentingItem(holder, (PresentingItem)item, position);
                return;
            }

            if (item.GetType() == typeof(PresentingItemCollection))
            {
                BindViewHolderPresentingGroupCollection(holder, (PresentingItemCollection)item, position);
                return;
            }

            if (item.GetType() == typeof(PresentingLaneItem))
            {
                BindViewHolderPresentingGroupItemCollection(holder, (PresentingLaneItem)item, position);
            }
        }

        /// <summary>
        /// Binds the header row: the previous/next buttons, a spinner built from the meet-event
        /// titles with the current event preselected, and a hidden error text. Button handlers are
        /// removed and re-added for the same reuse reason as the swipe handlers.
        /// </summary>
        private void BindViewHolderPresentingItem(
            CachingTouchViewHolder holder, PresentingItem item, int position)
        {
            var previousButton = holder.FindCachedViewById<ImageButton>(Resource.Id.previus_event);

            if (previousButton != null)
            {
                previousButton.Click -= _previousMeetEventItemButton_Click;
                previousButton.Click += _previousMeetEventItemButton_Click;
            }

            var nextButton = holder.FindCachedViewById<ImageButton>(Resource.Id.next_event);

            if (nextButton != null)
            {
                nextButton.Click -= _nextMeetEventItemButton_Click;
                nextButton.Click += _nextMeetEventItemButton_Click;
            }

            // A new adapter is built on every bind from the current titles, so the spinner follows
            // changes to the event list.
            using var adapter = new ArrayAdapter<string>(Context,
                Resource.Layout.support_simple_spinner_dropdown_item,
                VmMeetEvents.MeetEventsTitle.ToArray());
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            var spinnerview = holder.FindCachedViewById<Spinner>(Resource.Id.event_spinner);

            if (spinnerview != null)
            {
                spinnerview.Adapter = adapter;
                spinnerview.Prompt = "Velg øvelse";
                // The selection is the index of the first title equal to the current event's
                // description. FindIndex gives -1 when no title matches.
                spinnerview.SetSelection(
                    VmMeetEvents
                        .MeetEventsTitle
                        .FindIndex(x => x == _meetEvent.EventDescription));

                // The handler maps the chosen position into the flattened sessions list, so the
                // title list must have the same order and count as that list.
                spinnerview.ItemSelected -= RaceEventCollectionViewSpinner_ItemSelected;
                spinnerview.ItemSelected += RaceEventCollectionViewSpinner_ItemSelected;
            }

            // The error text is hidden on every header bind.
            var errorView = holder.FindCachedViewById<TextView>(Resource.Id.error_text);

            if (errorView != null)
            {
                errorView.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Header "next" button; it has the same effect as a left swipe.
        /// </summary>
        private void _nextMeetEventItemButton_Click(object sender, EventArgs e)
        {
            Logger.ModuleCalled();
            SetMeetAndMeetEvent(VmMeetEvents.GetNextMeetEventItem(_meetEvent));
        }

        /// <summary>
        /// Left-swipe callback; it moves to the event after the current one.
        /// </summary>
        private void NextMeetEventItem()
        {
            Logger.ModuleCalled();
            SetMeetAndMeetEvent(VmMeetEvents.GetNextMeetEventItem(_meetEvent));
        }

        /// <summary>
        /// Header "previous" button; it has the same effect as a right swipe.
        /// </summary>
        private void _previousMeetEventItemButton_Click(object sender, EventArgs e)
        {
            Logger.ModuleCalled();
            SetMeetAndMeetEvent(VmMeetEvents.GetPreviousMeetEventItem(_meetEvent));
        }

        /// <summary>
        /// Right-swipe callback; it moves to the event before the current one.
        /// </summary>
        private void PreviousMeetEventItem()
        {
            Logger.ModuleCalled();
            SetMeetAndMeetEvent(VmMeetEvents.GetPreviousMeetEventItem(_meetEvent));
        }

        /// <summary>
        /// Flattens every session's events in session order and uses the spinner position as an
        /// index into that list. For example, with sessions of 3 and 2 events, position 4 picks the
        /// second event of the second session.
        /// </summary>
        private void RaceEventCollectionViewSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            Logger.ModuleCalled();

            var meetEventArray =
                VmMeetEvents.MeetEvents.Sessions.SelectMany(x => x.MeetEvents)
                    .Select(y => y)
                    .ToArray();

            _meetEvent = meetEventArray[e.Position];
            VmEventRaces.RaceId = meetEventArray[e.Position].EventNumber;
        }

        /// <summary>
        /// Binds a group row. The card is hidden when the group text is null or empty, and the text
        /// is assigned either way.
        /// </summary>
        private static void BindViewHolderPresentingGroupCollection(
            CachingTouchViewHolder holder, PresentingItemCollection item, int position)
        {
            var cardView = holder.FindCachedViewById<CardView>(Resource.Id.presentation_cardview);

            if (cardView != null)
            {
                cardView.Visibility = string.IsNullOrEmpty(item.CollectionText) ? ViewStates.Gone : ViewStates.Visible;
            }

            var cardTextView = holder.FindCachedViewById<TextView>(Resource.Id.textview_cardview);

            if (cardTextView != null)
            {
                cardTextView.Text = item.CollectionText;
            }
        }

        /// <summary>
        /// Binds a lane row. It tags the row view with the item's UId and builds fresh adapters for
        /// the lap and name lists on every bind. It then sets the visibility, text, images and
        /// colours of each part from the item's flags.
        /// </summary>
        private void BindViewHolderPresentingGroupItemCollection(
            CachingTouchViewHolder holder, PresentingLaneItem item, int position)
        {
            holder.ItemView.Tag = item.UId.ToString();

            var lapsRecyclerView = holder.FindCachedViewById<RecyclerView>(Resource.Id.laptimes_recyclerview);

            var lapsRecyclerViewAdapter = item.Laps.GetRecyclerAdapter(BindViewHolderPresentingLapTimes,
                Resource.Layout.listview_presentationresultlaps);

            if (lapsRecyclerView != null)
            {

                // Uses 4 lap columns in portrait and 8 otherwise. If the resources or
                // configuration are null, the comparison fails and 8 is used.
                using var layoutManager = (Activity.Resources?.Configuration?.Orientation == Orientation.Portrait)
                    ? new GridLayoutManager(Activity, 4)
                    : new GridLayoutManager(Activity, 8);

                lapsRecyclerView.SetLayoutManager(layoutManager);
                lapsRecyclerView.SetAdapter(lapsRecyclerViewAdapter);

                // Laps are shown only when the row is expanded and there are more lap entries than
                // team members. For example, 4 names with 4 lap entries stay hidden even when
                // expanded, while 4 names with 8 lap entries are shown.
                lapsRecyclerView.Visibility = (item.Laps.Count > item.Team.Count)
                    ? item.IsExpanded ? ViewStates.Visible : ViewStates.Gone
                    : ViewStates.Gone;
            }

            var namesRecyclerView = holder.FindCachedViewById<RecyclerView>(Resource.Id.names_recyclerview);

            var namesRecyclerAdapter =
                item.Team.GetRecyclerAdapter(BindViewHolderPresentingTeamNames, Resource.Layout.listview_presentationresultnames);

            if (namesRecyclerView != null)
            {
                using var layoutManager = new LinearLayoutManager(Activity);
                namesRecyclerView.SetLayoutManager(layoutManager);
                namesRecyclerView.SetAdapter(namesRecyclerAdapter);

                // Names are shown only when the row is expanded and the team has at least one
                // member.
                namesRecyclerView.Visibility = (item.Team.Count > 0)
                    ? item.IsExpanded ? ViewStates.Visible : ViewStates.Gone
                    : ViewStates.Gone;
            }

            var motifView = holder.FindCachedViewById<ConstraintLayout>(Resource.Id.presentation_motif);

            if (motifView != null)
            {
                motifView.Visibility = (item.ShowLaneIndicator) ? ViewStates.Visible : ViewStates.Gone;
            }

            var motifTextView = holder.FindCachedViewById<TextView>(Resource.Id.presentation_motif_textview);

            if (motifTextView != null)
            {
                motifTextView.Text = item.LaneIndicatorText;
            }

            var leftTitleView = holder.FindCachedViewById<TextView>(Resource.Id.items_descriptiontext);

            if (leftTitleView != null)
            {
                leftTitleView.Text = item.LeftTitleText;
                leftTitleView.Visibility = item.LeftTitleTextIsVisible ? ViewStates.Visible : ViewStates.Gone;

                var leftDetailsView = holder.FindCachedViewById<TextView>(Resource.Id.items_descriptiontext_detail);

                if (leftDetailsView != null)
                {
                    leftDetailsView.Text = item.LeftDetailText;
                    leftDetailsView.Visibility = item.LeftDetailTextIsVisible ? ViewStates.Visible : ViewStates.Gone;

                    var leftImageView = holder.FindCachedViewById<ImageView>(Resource.Id.items_leftimage);

                    if (leftImageView != null)
                    {
                        // Values 1 to 5 pick the left icon, and only value 3 switches both left
                        // texts to white. Any other value changes neither image nor colour, so a
                        // reused holder keeps whatever it showed last.
                        switch (item.LeftImageNumber)
                        {
                            case 1:
                                leftImageView.SetImageResource(Resource.Mipmap.presentation_premium_icon_new);
                                leftTitleView.SetTextColor(Color.Black);
                                leftDetailsView.SetTextColor(Color.Black);
                                break;

                            case 2:
                                leftImageView.SetImageResource(Resource.Mipmap.presentation_prelims_icon);
                                leftTitleView.SetTextColor(Color.Black);
                                leftDetailsView.SetTextColor(Color.Black);
                                break;

                            case 3:
                                leftImageView.SetImageResource(Resource.Mipmap.presentation_finals_icon);
                                leftTitleView.SetTextColor(Color.White);
                                leftDetailsView.SetTextColor(Color.White);
                                break;

                            case 4:
                                leftImageView.SetImageResource(Resource.Mipmap.presentation_relay_icon);
                                leftTitleView.SetTextColor(Color.Black);
                                leftDetailsView.SetTextColor(Color.Black);
                                break;

                            case 5:
                                leftImageView.SetImageResource(Resource.Mipmap.presentation_mixed_icon);
                                leftTitleView.SetTextColor(Color.Black);
                                leftDetailsView.SetTextColor(Color.Black);
                                break;

                            default:
                                break;
                        }

                        leftImageView.Visibility = item.LeftImageIsVisible ? ViewStates.Visible : ViewStates.Gone;
                    }
                }
            }

            var middleMedalView = holder.FindCachedViewById<ImageView>(Resource.Id.items_midimage);

            if (middleMedalView != null)
            {
                // The visibility set in case 0 is overwritten just below by
                // LeftMedalImageIsVisible. For value 0 and unknown values, the image is left as
                // the reused holder had it.
                switch (item.LeftMedalImageNumber)
                {
                    case 0:
                        middleMedalView.Visibility = ViewStates.Gone;
                        break;

                    case 1:
                        middleMedalView.SetImageResource(Resource.Mipmap.medal_gold_2018);
                        break;

                    case 2:
                        middleMedalView.SetImageResource(Resource.Mipmap.medal_silver_2018);
                        break;

                    case 3:
                        middleMedalView.SetImageResource(Resource.Mipmap.medal_bronze_2018);
                        break;
                    case 4:
                        middleMedalView.SetImageResource(Resource.Mipmap.prelims_badge);
                        break;

                    default:
                        break;
                }

                middleMedalView.Visibility = item.LeftMedalImageIsVisible ? ViewStates.Visible : ViewStates.Gone;
            }

            var middleProgramView = holder.FindCachedViewById<TextView>(Resource.Id.items_midtext);

            if (middleProgramView != null)
            {
                middleProgramView.Text = item.MiddleTitleText;
                middleProgramView.Visibility = item.MiddleTitleTextIsVisible ? ViewStates.Visible : ViewStates.Gone;

                var middleResultsView = holder.FindCachedViewById<TextView>(Resource.Id.items_subtext);

                if (middleResultsView != null)
                {
                    middleResultsView.Text = item.MiddleDetailText;
                    middleResultsView.Visibility = item.MiddleDetailTextIsVisible ? ViewStates.Visible : ViewStates.Gone;

                    var middleResultMiddleTextView = holder.FindCachedViewById<TextView>(Resource.Id.items_middle_subtext_middle);

                    if (middleResultMiddleTextView != null)
                    {
                        middleResultMiddleTextView.Text = item.MiddleDetailMiddleText;
                        middleResultMiddleTextView.Visibility = item.MiddleDetailMiddleTextIsVisible ? ViewStates.Visible : ViewStates.Gone;

                        var middleResultRightTextView = holder.FindCachedViewById<TextView>(Resource.Id.items_middle_subtext_right);

                        if (middleResultRightTextView != null)
                        {
                            middleResultRightTextView.Text = item.MiddleDetailRightText;
                            middleResultRightTextView.Visibility = item.MiddleDetailRightTextIsVisible ? ViewStates.Visible : ViewStates.Gone;

                            // PositiveLongTime uses the link colour, Positive uses red, and every
                            // other value uses the primary text colour.
                            switch (item.MiddleDetailRightTextColor)
                            {
                                case SwimmingTimeTxtColor.PositiveLongTime:
                                    middleResultRightTextView.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.androidx_link)));
                                    break;

                                case SwimmingTimeTxtColor.Positive:
                                    middleResultRightTextView.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.androidx_red)));
                                    break;

                                default:
                                    middleResultRightTextView.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.androidx_primary_text)));
                                    break;
                            }
                        }
                    }
                }
            }

            var rightMedalView = holder.FindCachedViewById<ImageView>(Resource.Id.items_rightimage);

            if (rightMedalView != null)
            {
                // The right image is always the finals icon; only its visibility depends on the
                // item.
                rightMedalView.SetImageResource(Resource.Mipmap.presentation_finals_icon);
                rightMedalView.Visibility = item.RightImageIsVisible ? ViewStates.Visible : ViewStates.Gone;

                var rightTextView = holder.FindCachedViewById<TextView>(Resource.Id.items_righttext);

                if (rightTextView != null)
                {
                    rightTextView.Text = item.RightTitleText;
                    rightTextView.Visibility = item.RightTitleTextIsVisible ? ViewStates.Visible : ViewStates.Gone;

                    var rightDetailsView = holder.FindCachedViewById<TextView>(Resource.Id.items_subtext_right);

                    if (rightDetailsView != null)
                    {
                        rightDetailsView.Text = item.RightDetailText;
                        rightDetailsView.Visibility = item.RightDetailTextIsVisible ? ViewStates.Visible : ViewStates.Gone;
                    }
                }
            }
        }

        /// <summary>
        /// Fills one team row with a name and a time.
        /// </summary>
        private void BindViewHolderPresentingTeamNames(
            CachingViewHolder holder, PresentingTeamNameItem item, int position)
        {
            holder.FindCachedViewById<TextView>(Resource.Id.lane_names_textview).Text = item.NameText;
            holder.FindCachedViewById<TextView>(Resource.Id.lane_time_textview).Text = item.TimeText;
        }

        /// <summary>
        /// Each lap collection gets its own vertical list of lap times, with a new adapter on every
        /// bind.
        /// </summary>
        private void BindViewHolderPresentingLapTimes(CachingViewHolder holder, PresentingLapTimeItemCollection item, int position)
        {
            var lapTimesRecyclerView = holder.FindCachedViewById<RecyclerView>(Resource.Id.laptimes_lap_recyclerview);

            var lapTimeRecyclerAdapter =
                item.GetRecyclerAdapter(BindViewHolderPresentingLapTime, Resource.Layout.listview_presentationresultlaptime);

            if (lapTimesRecyclerView != null)
            {

                using var layoutManager = new LinearLayoutManager(Activity);
                lapTimesRecyclerView.SetLayoutManager(layoutManager);
                lapTimesRecyclerView.SetAdapter(lapTimeRecyclerAdapter);
            }
        }

        /// <summary>
        /// Unknown, NotSwimming and Dsq share the tertiary colour. ShowDsqWithCode uses its own
        /// colour and also makes the text bold.
        /// </summary>
        private void BindViewHolderPresentingLapTime(
            CachingViewHolder holder, PresentingLapTimeItem item, int position)
        {
            var lapTimeView = holder.FindCachedViewById<TextView>(Resource.Id.items_descriptiontext);
            lapTimeView.Text = item.TimeText;
            lapTimeView.Visibility = (item.TimeTextIsVisible) ? ViewStates.Visible : ViewStates.Gone;

            switch (item.TimeTextColor)
            {
                case SwimmingTimeTxtColor.PositiveLongTime:
                    lapTimeView.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.androidx_link)));
                    break;

                case SwimmingTimeTxtColor.Positive:
                    lapTimeView.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.androidx_red)));
                    break;

                case SwimmingTimeTxtColor.Unknown:
                    lapTimeView.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.androidx_tertiary_text_dark)));
                    break;

                case SwimmingTimeTxtColor.NotSwimming:
                    lapTimeView.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.androidx_tertiary_text_dark)));
                    break;

                case SwimmingTimeTxtColor.Dsq:
                    lapTimeView.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.androidx_tertiary_text_dark)));
                    break;

                case SwimmingTimeTxtColor.ShowDsqWithCode:
                    lapTimeView.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.androidx_selected_avalanche)));
                    lapTimeView.SetTypeface(lapTimeView.Typeface, TypefaceStyle.Bold);

                    break;

                default:
                    lapTimeView.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.androidx_primary_text)));
                    break;
            }
        }

        /// <summary>
        /// Only newPosition is used. It toggles expansion on lane rows and does nothing for other
        /// row types or while the view model is busy. The lists in the clicked view are shown or
        /// hidden directly, without asking the adapter to rebind, so the new state is fully applied
        /// only at the next bind.
        /// </summary>
        private void OnClickToggleExpand(int oldPosition, View oldView, int newPosition, View newView)
        {
            Logger.ModuleCalled();

            if (VmEventRaces.PresentingFlatCollection.ElementAt(newPosition) is PresentingLaneItem item
                && !(item == null || VmEventRaces.UiViewModelIsBussy))
            {
                item.IsExpanded = !item.IsExpanded;

                if (newView.FindViewById(Resource.Id.laptimes_recyclerview) is RecyclerView lapTimesRecyclerView
                    && newView
                    .FindViewById(Resource.Id.names_recyclerview) is RecyclerView namesRecyclerView)
                {
                    // The item's new state decides the direction. When the lap list was hidden
                    // because there were too few laps, expanding shows it anyway.
                    if (!item.IsExpanded)
                    {
                        var outAnimation = AnimationUtils.LoadAnimation(Activity, Resource.Animation.fadeoutcard);

                        if (outAnimation != null)
                        {
                            outAnimation.Reset();
                            // The fade-out lasts 2000 ms, but the lists become Gone right after it
                            // starts.
                            outAnimation.Duration = 2000;

                            lapTimesRecyclerView.ClearAnimation();
                            lapTimesRecyclerView.StartAnimation(outAnimation);
                        }

                        lapTimesRecyclerView.Visibility = ViewStates.Gone;
                        namesRecyclerView.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        // The names list is also shown here even when the team is empty; the next
                        // rebind applies the count rules again.
                        lapTimesRecyclerView.Visibility = namesRecyclerView.Visibility = ViewStates.Visible;

                        var inAnimation = AnimationUtils.LoadAnimation(Activity, Resource.Animation.fadeincard);

                        if (inAnimation != null)
                        {
                            inAnimation.Reset();
                            lapTimesRecyclerView.ClearAnimation();
                            lapTimesRecyclerView.StartAnimation(inAnimation);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
