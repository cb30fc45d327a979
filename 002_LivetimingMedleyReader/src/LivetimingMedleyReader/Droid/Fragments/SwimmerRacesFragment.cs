/*
 * Shows the races of a set of swimmers or swim clubs as one scrolling list, whose rows come from
 * the view model's flat collection of header, event, group and lane items. The lists and titles
 * arrive either through the public setter methods or from a bundle holding camel-case JSON, and
 * OnSaveInstanceState writes the same keys back so a recreated fragment can restore them.
 * OnViewCreated wires the multi-type adapter, pull-to-refresh and a full redraw on collection
 * changes. The options menu switches the sort order, and a PropertyChanged handler keeps the menu
 * icons in step. Lifecycle callbacks attach that handler at most once and release bindings and
 * subscriptions together with the views.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.CardView.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using AuditApp.Android;
using GalaSoft.MvvmLight.Helpers;
using LivetimingHub;
using LivetimingHub.Helpers;
using LivetimingHub.Models;
using LivetimingHub.Resources;
using LivetimingHub.ViewModels;
using LivetimingMedleyReader.Droid.Adapters;
using LivetimingMedleyReader.Droid.Helpers;
using LivetimingMedleyReader.Droid.ViewInit;
using Microsoft.Extensions.Logging;
using MvvmHelpers;
using Xamarin.Essentials;

namespace LivetimingMedleyReader.Droid.Fragments
{
    /// <summary>
    /// Fragment showing the race list. The public methods grouped in the ISupportFragment region
    /// are how other code hands it data, titles, and sort or refresh requests. Its view models are
    /// resolved from StartUp.ServiceProvider when the fragment is constructed, so it works on
    /// whatever instances that container returns for those interfaces.
    /// </summary>
    public class SwimmerRacesFragment : Fragment, ISupportFragment
    {
        /// <summary>
        /// Resolved once at construction. The as-cast leaves it null when the provider returns
        /// nothing of that type, and most methods log through it as their first step, so a logger
        /// registration is required.
        /// </summary>
        private ILogger<SwimmerRacesFragment> Logger { get; } = StartUp.ServiceProvider.GetService(typeof(ILogger<SwimmerRacesFragment>)) as ILogger<SwimmerRacesFragment>;
        
        /// <summary>
        /// Fragment-level bindings that live as long as the current view; only the refresher's busy
        /// binding is added here. OnDestroyView detaches each one and empties the list. Row
        /// bindings for the summary row are kept on its view holder instead.
        /// </summary>
        private readonly List<GalaSoft.MvvmLight.Helpers.Binding> _bindings = new();
        /// <summary>
        /// Holds the collection-change subscription made in OnViewCreated. Clearing it in
        /// OnDestroyView disposes every subscription it holds but leaves the container open, so the
        /// next OnViewCreated can add to it again. Disposing the container instead would make any
        /// later addition be disposed at once.
        /// </summary>
        private readonly System.Reactive.Disposables.CompositeDisposable _subscriptions = new();
        /// <summary>
        /// Source of every list row, title, statistic and the sort state shown here. The fragment
        /// writes its input lists and titles into it and reads everything back through bindings and
        /// the flat collection.
        /// </summary>
        private ISwimmerRacesViewModel VmSwimmerRaces { get; } = StartUp.ServiceProvider.GetService(typeof(ISwimmerRacesViewModel)) as ISwimmerRacesViewModel;
        private ISwimmersViewModel VmSwimmer = StartUp.ServiceProvider.GetService(typeof(ISwimmersViewModel)) as ISwimmersViewModel;
        /// <summary>
        /// Only its MeetEvents list is used. It is handed to AddSortingData whenever swimmer or
        /// club lists are set or restored.
        /// </summary>
        private IMeetEventsViewModel VmMeetEvents = StartUp.ServiceProvider.GetService(typeof(IMeetEventsViewModel)) as IMeetEventsViewModel;

        #region Menu Buttons
        /// <summary>
        /// Menu entries captured in OnCreateOptionsMenu so that SetSortIcon can change their icons
        /// later. They stay null until the menu is created, which is why every icon update goes
        /// through a null-conditional call. The sort_by_race entry is stored in
        /// _sortByRankMenuItem.
        /// </summary>
        private IMenuItem _sortByClassMenuItem;
        private IMenuItem _sortByHeatMenuItem;
        private IMenuItem _sortByRankMenuItem;
        #endregion
        
        #region Lifecycle functions
        #region Load ViewModel from Bundle
        /// <summary>
        /// Parse various Const variables from Bundle-Object
        /// </summary>
        /// <param name="bundle">Bundle array</param>
        private void ParseBundle(Bundle bundle)
        {
            Logger.ModuleCalled(nameof(ParseBundle));
            
            //check for and load class variables from bundle.
            if (bundle.ContainsKey("_swimmers"))
            {
                // Each list is cleared before its restored contents are added. Reading a bundle
                // therefore replaces whatever the view model already held instead of appending to
                // it.
                VmSwimmerRaces.Swimmers.Clear();
                // The JSON is read with the same camel-case naming policy that OnSaveInstanceState
                // writes with. Changing the policy on one side only would leave the restored items
                // with unmatched property names and default values.
                VmSwimmerRaces.Swimmers.AddRange(JsonSerializer.Deserialize<List<SwimmerItem>>(bundle.GetString("_swimmers")??string.Empty, new JsonSerializerOptions {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                }));
                // Sorting data is rebuilt from the meet's events after the list is loaded. When
                // the bundle holds both lists, this call runs twice, once after each list.
                VmSwimmerRaces.AddSortingData(VmMeetEvents.MeetEvents);
            }

            if (bundle.ContainsKey("_swimClubs"))
            {
                VmSwimmerRaces.SwimClubs.Clear();
                // Clubs are restored like swimmers: the existing list is cleared, the saved array
                // is read with the same naming policy, and sorting data is rebuilt afterwards.
                VmSwimmerRaces.SwimClubs.AddRange(JsonSerializer.Deserialize<List<SwimClubItem>>(bundle.GetString("_swimClubs")??string.Empty, new JsonSerializerOptions {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                }));
                VmSwimmerRaces.AddSortingData(VmMeetEvents.MeetEvents);
            }

            // A missing title key clears the title instead of keeping the previous value, so text
            // set for an earlier swimmer or club does not carry over. A key holding null also ends
            // as an empty title. The sub-title below follows the same rule.
            if (bundle.ContainsKey("title"))
            {
                VmSwimmerRaces.UiTitle = bundle.GetString("title") ?? string.Empty;
            }
            else
            {
                VmSwimmerRaces.UiTitle = string.Empty;
            }
            
            if (bundle.ContainsKey("subTitle"))
            {
                VmSwimmerRaces.UiSubTitle = bundle.GetString("subTitle") ?? string.Empty;
            }
            else
            {
                VmSwimmerRaces.UiSubTitle = string.Empty;
            }
        }
        #endregion

        #region OnCreate()
        /// <summary>
        /// Saved state is preferred over Arguments. A fragment recreated after a configuration
        /// change reloads the lists it saved rather than the ones it was first created with. A
        /// first creation has no saved state and reads Arguments.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            Logger.ModuleCalled(nameof(OnCreate));
            base.OnCreate(savedInstanceState);
            // Logs the managed thread id at debug level, which shows the thread the fragment is
            // created on when reading logs.
            Logger.LogDebug("[{ThreadManagedThreadId}] OnCreateView", System.Threading.Thread.CurrentThread.ManagedThreadId);

            // Without this flag Android does not call OnCreateOptionsMenu or OnOptionsItemSelected
            // for this fragment. The sort menu, its icons and the PropertyChanged handler attached
            // there would then be absent.
            HasOptionsMenu = true;

            //------> Get ListItem data from save instance or bundle.
            ParseBundle(savedInstanceState ?? Arguments);
        }
        #endregion

        #region OnCreateView()
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Logger.ModuleCalled(nameof(OnCreateView));
            // With no inflater no view is produced. Android then skips OnViewCreated, so no
            // adapter, refresher or subscription is set up.
            if (inflater == null)
            {
                return null;
            }
            
            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            var view = inflater.Inflate(LivetimingMedleyReader.Droid.Resource.Layout.fragment_swimmer_races, container, false);
            return view;
        }
        #endregion
        
        #region OnViewCreated()
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            Logger.ModuleCalled(nameof(OnViewCreated));
            if (view == null)
            {
                return;
            }

            // The type array and the layout array are in matching order, so each row type is shown
            // with the layout at the same index: RaceItemHeader with swim_meet_view,
            // PresentingItem with the body layout, PresentingItemCollection with the header
            // layout, and PresentingLaneItem with presenting_race_list_item. A new row type needs
            // an entry at the same position in both arrays and a branch in
            // BindViewHolderPresentingFlatItem. Row clicks go to OnClickToggleExpand.
            var presentingAdapter = VmSwimmerRaces.PresentingFlatCollection.GetObservableMulticlassRecyclerAdapter(BindViewHolderPresentingFlatItem,
                new[] {typeof(RaceItemHeader), typeof(PresentingItem), typeof(PresentingItemCollection),typeof(PresentingLaneItem)},
                new[] {
                    LivetimingMedleyReader.Droid.Resource.Layout.swim_meet_view,
                    LivetimingMedleyReader.Droid.Resource.Layout.presenting_race_list_item_body,
                    LivetimingMedleyReader.Droid.Resource.Layout.presenting_race_list_item_header,
                    LivetimingMedleyReader.Droid.Resource.Layout.presenting_race_list_item
                },
                OnClickToggleExpand);
            
            // The refresher is optional in the layout. Without it there is neither pull-to-refresh
            // nor a busy spinner, but the list still shows and sorts.
            var _refresher = view.FindViewById<SwipeRefreshLayout>(LivetimingMedleyReader.Droid.Resource.Id.myRefresher);
            if (_refresher != null)
            {
                // The spinner cycles through these four colors while it is showing.
                _refresher.SetColorSchemeResources( 
                    LivetimingMedleyReader.Droid.Resource.Color.primaryColorBlue,
                    LivetimingMedleyReader.Droid.Resource.Color.primaryColorIceBlue,
                    LivetimingMedleyReader.Droid.Resource.Color.secondaryColorBlue,
                    LivetimingMedleyReader.Droid.Resource.Color.secondaryColorIceBlue);
            
                // Each pull gesture runs the view model's refresh command, but only when
                // CanExecute allows it. Awaiting with ConfigureAwait(true) resumes on the captured
                // UI context after the command completes.
                Observable
                    .FromEventPattern(x => _refresher.Refresh += x,
                        x => _refresher.Refresh -= x)
                    .Subscribe(async c =>
                    {
                        if (VmSwimmerRaces.RefreshAsyncCommand.CanExecute(null))
                        {
                            await VmSwimmerRaces.RefreshAsyncCommand.ExecuteAsync().ConfigureAwait(true);
                        }
                    });
            
                // One-way from view model to view: the spinner shows while UiViewModelIsBussy is
                // true and stops when it turns false, so it also reflects refreshes started
                // through Refresh. It is saved in _bindings so OnDestroyView can detach it.
                var setBind = new Binding<bool, bool>(VmSwimmerRaces, () => VmSwimmerRaces.UiViewModelIsBussy, _refresher, () => _refresher.Refreshing, BindingMode.OneWay);
                _bindings.Add(setBind);
            }

            var recyclerViewpresentingMessages = view.FindViewById<RecyclerView>(LivetimingMedleyReader.Droid.Resource.Id.myRecyclerView);
            if (recyclerViewpresentingMessages != null)
            {
                // Rows stack vertically. The sort methods cast this list's layout manager to
                // LinearLayoutManager when they scroll to the top, so it must remain a linear one.
                using var layoutManager = new LinearLayoutManager(Activity);
                recyclerViewpresentingMessages.SetLayoutManager(layoutManager);
                recyclerViewpresentingMessages.SetAdapter(presentingAdapter);
            }

            //What to do when the list of presenting data changes
            _subscriptions.Add(Observable
                .FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>
                    (x => VmSwimmerRaces.PresentingFlatCollection.CollectionChanged += x,
                        x => VmSwimmerRaces.PresentingFlatCollection.CollectionChanged -= x)
                .Subscribe(e =>
                {
                    // Collection events can be raised off the UI thread, so the redraw is posted
                    // to the main thread before the adapter is touched.
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // Only Reset, Add and Remove trigger a redraw. Replace and Move
                        // notifications pass through without one.
                        if (e.EventArgs.Action == NotifyCollectionChangedAction.Reset
                            || e.EventArgs.Action == NotifyCollectionChangedAction.Add
                            || e.EventArgs.Action == NotifyCollectionChangedAction.Remove
                        )
                        {
                            // A full data-set change makes every visible row bind again, not only
                            // the rows in the changed range.
                            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() => { presentingAdapter?.NotifyDataSetChanged(); });
                        }
                    });
                }));

        }
        #endregion

        #region OnHiddenChanged
        /// <summary>
        /// Called when the hidden state (as returned by isHidden() of the fragment has changed. 
        /// Fragments start out not hidden; this will be called whenever the fragment changes state from that.
        /// </summary>
        /// <param name="hidden">The new hidden state (as returned by isHidden())</param>
        public override void OnHiddenChanged(bool hidden)
        {
            Logger.ModuleCalled(nameof(OnHiddenChanged));
            base.OnHiddenChanged(hidden);

            // Hiding stops sort-icon updates and tells the view model it is off screen; showing
            // again starts them anew.
            if (hidden)
            {
                VmSwimmerRaces.PropertyChanged -= VmSwimmerRaces_PropertyChanged; 
                VmSwimmerRaces.ViewModelDidDisappear();
            }
            else
            {
                // Removing before adding keeps exactly one handler attached, even when OnResume or
                // OnCreateOptionsMenu has attached it already. Removing a handler that is not
                // attached does nothing in C#, so the pair also works when no handler is present.
                VmSwimmerRaces.PropertyChanged -= VmSwimmerRaces_PropertyChanged;
                VmSwimmerRaces.PropertyChanged += VmSwimmerRaces_PropertyChanged;
                // ViewModelDidAppear and ViewModelDidDisappear are paired with the hidden state
                // here, and with OnResume and OnPause below.
                VmSwimmerRaces.ViewModelDidAppear();
            }
        }
        
        /// <summary>
        /// Leaving the foreground stops sort-icon updates and tells the view model the list is off
        /// screen, the same as the hidden branch of OnHiddenChanged.
        /// </summary>
        public override void OnPause()
        {
            Logger.ModuleCalled(nameof(OnPause));
            base.OnPause();
            VmSwimmerRaces.PropertyChanged -= VmSwimmerRaces_PropertyChanged; 
            VmSwimmerRaces.ViewModelDidDisappear();
        }

        public override void OnResume()
        {
            Logger.ModuleCalled(nameof(OnResume));
            base.OnResume();
            // Sort-icon updates start again, once, as the options menu also attaches them.
            VmSwimmerRaces.PropertyChanged -= VmSwimmerRaces_PropertyChanged;
            VmSwimmerRaces.PropertyChanged += VmSwimmerRaces_PropertyChanged;
            VmSwimmerRaces.ViewModelDidAppear();
        }

        #endregion

        #region OnDestroyView()
        public override void OnDestroyView()
        {
            Logger.ModuleCalled(nameof(OnDestroyView));
            base.OnDestroyView();
            // The bindings and the list's subscription end with the destroyed views. The header
            // row's bindings are replaced as it is bound again.
            _bindings.ForEach(x => x.Detach());
            // The list is emptied after detaching, so the next OnViewCreated starts with only its
            // own refresher binding.
            _bindings.Clear();
            _subscriptions.Clear();
        }
        #endregion

        #region OnSaveInstanceState()
        /// <summary>
        /// Writes the four keys that ParseBundle reads, using the same names and the same
        /// camel-case naming. Any key added or renamed here must change there too; otherwise
        /// restoring skips it without error.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState)
        {
            Logger.ModuleCalled(nameof(OnSaveInstanceState));
            // With no bundle nothing is saved, and the base call is skipped as well.
            if (outState == null)
            {
                return;
            }

            outState.PutString("_swimmers", JsonSerializer.Serialize(VmSwimmerRaces.Swimmers, new JsonSerializerOptions {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            }));
            
            outState.PutString("_swimClubs", JsonSerializer.Serialize(VmSwimmerRaces.SwimClubs, new JsonSerializerOptions {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            }));
            
            // Titles are saved even when empty. ParseBundle turns a null or missing title into an
            // empty one, so both restore the same way.
            outState.PutString("title", VmSwimmerRaces.UiTitle);
            outState.PutString("subTitle", VmSwimmerRaces.UiSubTitle);
            
            base.OnSaveInstanceState(outState);
        }
        #endregion

        #region OnOptionsItemSelected()
        /// <summary>
        /// Each sort entry works as a toggle. Choosing the sort that is already active returns to
        /// automatic order; otherwise that sort is applied. For example, with SortOrder at Heat,
        /// tapping the heat entry runs SortByAuto and tapping the class entry runs SortByClass.
        /// Icons are not set here; they change when the view model reports a SortOrder change
        /// through VmSwimmerRaces_PropertyChanged.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Logger.ModuleCalled(nameof(OnOptionsItemSelected));
            // A null item is reported as not handled, and no sort runs.
            if (item == null)
            {
                return false;
            }

            switch (item.ItemId)
            {
                case LivetimingMedleyReader.Droid.Resource.Id.sort_by_class:
                {
                    if (VmSwimmerRaces.SortOrder == SortType.Class)
                    {
                        SortByAuto();
                    }
                    else
                    {
                        SortByClass();
                    }
                    break;
                }
                
                case LivetimingMedleyReader.Droid.Resource.Id.sort_by_race:
                {
                    if (VmSwimmerRaces.SortOrder == SortType.Race)
                    {
                        SortByAuto();
                    }
                    else
                    {
                        SortByRace();
                    }
                    break;
                }
                
                case LivetimingMedleyReader.Droid.Resource.Id.sort_by_heat:
                {
                    if (VmSwimmerRaces.SortOrder == SortType.Heat)
                    {
                        SortByAuto();
                    }
                    else
                    {
                        SortByHeat();
                    }
                    break;
                }
                
                // Any other item id, not only the sort entries, also resets to automatic order
                // before the base handler runs.
                default:
                {
                    SortByAuto();
                    break;
                }
            }

            // The value returned for every item, sort entries included, is whatever the base
            // handler returns.
            return base.OnOptionsItemSelected(item);
        }
        #endregion

        #region OnCreateOptionsMenu()
        /// <summary>
        /// Besides inflating the sort menu, this captures its three entries, attaches the SortOrder
        /// handler once, and paints the icons for the current order straight away, because the
        /// handler only reacts to later changes.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            Logger.ModuleCalled(nameof(OnCreateOptionsMenu));
            if (inflater == null || menu == null)
            {
                return;
            }
            
            inflater.Inflate(LivetimingMedleyReader.Droid.Resource.Menu.presenting_race_sort, menu);
            _sortByRankMenuItem = menu.FindItem(LivetimingMedleyReader.Droid.Resource.Id.sort_by_race);
            _sortByHeatMenuItem = menu.FindItem(LivetimingMedleyReader.Droid.Resource.Id.sort_by_heat);
            _sortByClassMenuItem = menu.FindItem(LivetimingMedleyReader.Droid.Resource.Id.sort_by_class);

            VmSwimmerRaces.PropertyChanged -= VmSwimmerRaces_PropertyChanged; 
            VmSwimmerRaces.PropertyChanged += VmSwimmerRaces_PropertyChanged;
            
            SetSortIcon(VmSwimmerRaces.SortOrder);
            
            base.OnCreateOptionsMenu(menu, inflater);
        }
        #endregion
        #endregion
        #region On screen updates from ViewModel

        #region Set Menu-item Icons while rendering the menus.
        /// <summary>
        /// The icons are changed on the main thread, because the call can come from a
        /// PropertyChanged event raised on another thread. The active sort gets its sorted icon and
        /// the other two get plain icons. For example, Race puts ic_sort_rank_asc on the rank
        /// entry, ic_heat on the heat entry and ic_class on the class entry. Any value other than
        /// Class, Heat or Race shows all three plain icons.
        /// </summary>
        private void SetSortIcon(SortType sortType)
        {
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
            {
                switch (sortType)
                {
                    case SortType.Class:
                    {
                        _sortByHeatMenuItem?.SetIcon(LivetimingMedleyReader.Droid.Resource.Drawable.ic_heat);
                        _sortByRankMenuItem?.SetIcon(LivetimingMedleyReader.Droid.Resource.Drawable.ic_rank);
                        _sortByClassMenuItem?.SetIcon(LivetimingMedleyReader.Droid.Resource.Drawable.ic_sort_class_desc);
                        break;
                    }
                    
                    case SortType.Heat:
                    {
                        _sortByHeatMenuItem?.SetIcon(LivetimingMedleyReader.Droid.Resource.Drawable.ic_sort_heat);
                        _sortByRankMenuItem?.SetIcon(LivetimingMedleyReader.Droid.Resource.Drawable.ic_rank);
                        _sortByClassMenuItem?.SetIcon(LivetimingMedleyReader.Droid.Resource.Drawable.ic_class);
                        break;
                    }
                    
                    case SortType.Race:
                    {
                        _sortByHeatMenuItem?.SetIcon(LivetimingMedleyReader.Droid.Resource.Drawable.ic_heat);
                        _sortByRankMenuItem?.SetIcon(LivetimingMedleyReader.Droid.Resource.Drawable.ic_sort_rank_asc);
                        _sortByClassMenuItem?.SetIcon(LivetimingMedleyReader.Droid.Resource.Drawable.ic_class);
                        break;
                    }

                    default:
                    {
                        _sortByHeatMenuItem?.SetIcon(LivetimingMedleyReader.Droid.Resource.Drawable.ic_heat);
                        _sortByRankMenuItem?.SetIcon(LivetimingMedleyReader.Droid.Resource.Drawable.ic_rank);
                        _sortByClassMenuItem?.SetIcon(LivetimingMedleyReader.Droid.Resource.Drawable.ic_class);
                        break;
                    }
                }	
            });
        }
        /// <summary>
        /// Only SortOrder changes reach the menu; every other property change is ignored here.
        /// </summary>
        private void VmSwimmerRaces_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VmSwimmerRaces.SortOrder))
            {
                SetSortIcon(VmSwimmerRaces.SortOrder);
            }
        }
        #endregion

        #region Class interface - ISupportFragment ----
        /// <summary>
        /// Starts the view model's automatic sort without awaiting it, so the scroll and audit
        /// steps below run straight after the command begins.
        /// </summary>
        public void SortByAuto()
        {
            Logger.ModuleCalled(nameof(SortByAuto));
            VmSwimmerRaces.SortByAutoAsyncCommand.ExecuteAsync();
            
            // automatically scroll to top (most events while searching...)
            RecyclerView recyclerView = View.FindViewById<RecyclerView>(LivetimingMedleyReader.Droid.Resource.Id.myRecyclerView);
            // Scrolls only when the list has an adapter, which OnViewCreated sets. Jumping to
            // position 0 shows the re-sorted list from its start.
            if(recyclerView?.GetAdapter() is { })
                ((LinearLayoutManager)recyclerView.GetLayoutManager()).ScrollToPosition(0);

            try
            {
                // Any exception from the audit run is caught and logged as critical, so it cannot
                // interrupt the sort that has already started.
                AndroidPlaystoreAudit.Instance.Run(Xamarin.Essentials.Platform.CurrentActivity);
            }
            catch (Exception e)
            {
                Logger.CriticalException(e, nameof(SortByAuto));
            }
        }

        /// <summary>
        /// Same steps as SortByAuto, with the heat sort command.
        /// </summary>
        public void SortByHeat()
        {
            Logger.ModuleCalled(nameof(SortByHeat));
            VmSwimmerRaces.SortByHeatAsyncCommand.ExecuteAsync();
            
            // automatically scroll to top (most events while searching...)
            RecyclerView recyclerView = View.FindViewById<RecyclerView>(LivetimingMedleyReader.Droid.Resource.Id.myRecyclerView);
            if(recyclerView?.GetAdapter() is { })
                ((LinearLayoutManager)recyclerView.GetLayoutManager()).ScrollToPosition(0);

            try
            {
                AndroidPlaystoreAudit.Instance.Run(Xamarin.Essentials.Platform.CurrentActivity);
            }
            catch (Exception e)
            {
                Logger.CriticalException(e, nameof(SortByHeat));
            }
        }
        
        /// <summary>
        /// Same steps, with the class sort command. Discarding the configured awaitable means the
        /// task is started but not awaited, as in the other sort methods.
        /// </summary>
        public void SortByClass()
        {
            Logger.ModuleCalled(nameof(SortByClass));
            _ = VmSwimmerRaces.SortByClassAsyncCommand.ExecuteAsync().ConfigureAwait(true);

            // automatically scroll to top (most events while searching...)
            RecyclerView recyclerView = View.FindViewById<RecyclerView>(LivetimingMedleyReader.Droid.Resource.Id.myRecyclerView);
            if(recyclerView?.GetAdapter() is { })
                ((LinearLayoutManager)recyclerView.GetLayoutManager()).ScrollToPosition(0);

            try
            {
                AndroidPlaystoreAudit.Instance.Run(Xamarin.Essentials.Platform.CurrentActivity);
            }
            catch (Exception e)
            {
                Logger.CriticalException(e, nameof(SortByClass));
            }
        }
        
        /// <summary>
        /// Same steps, with the race sort command. OnOptionsItemSelected reaches this method from
        /// the sort_by_race entry.
        /// </summary>
        public void SortByRace()
        {
            Logger.ModuleCalled(nameof(SortByRace));
            VmSwimmerRaces.SortByRaceAsyncCommand.ExecuteAsync();
            
            // automatically scroll to top (most events while searching...)
            RecyclerView recyclerView = View.FindViewById<RecyclerView>(LivetimingMedleyReader.Droid.Resource.Id.myRecyclerView);
            if(recyclerView?.GetAdapter() is { })
                ((LinearLayoutManager)recyclerView.GetLayoutManager()).ScrollToPosition(0);

            try
            {
                AndroidPlaystoreAudit.Instance.Run(Xamarin.Essentials.Platform.CurrentActivity);
            }
            catch (Exception e)
            {
                Logger.CriticalException(e, nameof(SortByRace));
            }
        }

        /// <summary>
        /// Setting swimmers empties the club list, and SetMeetAndSwimClub does the reverse, so only
        /// one of the two lists holds entries afterwards. Sorting data is rebuilt from the meet
        /// events before the new swimmers are added, whereas ParseBundle rebuilds it after loading.
        /// </summary>
        public void SetMeetAndSwimmers(List<SwimmerItem> swimmers)
        {
            Logger.ModuleCalled(nameof(SetMeetAndSwimmers));
            VmSwimmerRaces.AddSortingData(VmMeetEvents.MeetEvents);
            
            VmSwimmerRaces.SwimClubs.Clear();
            VmSwimmerRaces.Swimmers.Clear();
            VmSwimmerRaces.Swimmers.AddRange(swimmers);
        }

        /// <summary>
        /// Mirror of SetMeetAndSwimmers: clears the swimmer list, then replaces the club list with
        /// the given clubs.
        /// </summary>
        public void SetMeetAndSwimClub(List<SwimClubItem> swimClubs)
        {
            Logger.ModuleCalled(nameof(SetMeetAndSwimClub));
            VmSwimmerRaces.AddSortingData(VmMeetEvents.MeetEvents);
            
            VmSwimmerRaces.Swimmers.Clear();
            VmSwimmerRaces.SwimClubs.Clear();
            VmSwimmerRaces.SwimClubs.AddRange(swimClubs);
        }

        /// <summary>
        /// Titles go straight into the view model, where the summary row's one-way bindings show
        /// them. The sub-title is empty when it is not passed.
        /// </summary>
        public void SetTitles(string title, string subTitle = "")
        {
            VmSwimmerRaces.UiTitle = title;
            VmSwimmerRaces.UiSubTitle = subTitle;
        }

        public void SetSearchText(string searchTextString)
        {
            Logger.ModuleCalled(nameof(SetSearchText));
        }

        /// <summary>
        /// Returns without work when the command reports it cannot run. Otherwise the command is
        /// started on a thread-pool thread and not awaited. Events it raises can therefore arrive
        /// off the UI thread, which the collection handler and SetSortIcon handle by posting their
        /// work to the main thread.
        /// </summary>
        public void Refresh()
        {
            Logger.ModuleCalled(nameof(Refresh));
            if(!VmSwimmerRaces.RefreshAsyncCommand.CanExecute(null))
                return;

            _ = Task.Run(async () => await VmSwimmerRaces.RefreshAsyncCommand.ExecuteAsync().ConfigureAwait(true));
        }
        #endregion
        #endregion

        #region other
        #region BindView functions (UI interaction functions)
         /// <summary>
         /// Sends each row to its bind method by exact runtime type, so a subclass of one of these
         /// types matches no branch and stays unbound. The holder carries the layout paired with
         /// the same type in OnViewCreated.
         /// </summary>
         private void BindViewHolderPresentingFlatItem(CachingTouchViewHolder holder, ObservableObject item, int position)
        {
            if (item.GetType() == typeof(RaceItemHeader))
                BindViewSwimMeetView(holder, (RaceItemHeader)item, position);
            
            if (item.GetType() == typeof(PresentingItem))
                BindViewHolderPresentingItem(holder, (PresentingItem)item, position);
            
            if (item.GetType() == typeof(PresentingItemCollection))
                BindViewHolderPresentingGroupCollection(holder, (PresentingItemCollection)item, position);
            
            if (item.GetType() == typeof(PresentingLaneItem))
                BindViewHolderPresentingGroupItemCollection(holder, (PresentingLaneItem)item, position);
        }
        
        /// <summary>
        /// Binds the summary row. It sets three localized section titles. For each count it adds a
        /// one-way binding from an int view-model property to the text, for example 3 shown as "3".
        /// It also adds a binding that shows the count's card when the matching flag is true and
        /// sets it to Gone when false, which frees the card's space instead of leaving a blank.
        /// </summary>
        private void BindViewSwimMeetView(CachingTouchViewHolder holder, RaceItemHeader item, int position)
        {
            //Statistics titile
            var statsTitle = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.titleStatsLine);
            // A view absent from the layout, or one whose text is null, is skipped; the same check
            // guards each text view below.
            if (statsTitle?.Text != null)
            {
                statsTitle.Text = LocalizedString.text_stats;
                statsTitle.Visibility = ViewStates.Visible;
            }

            //Awards title
            var awardsTitle = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.titleAwardsLine);
            if (awardsTitle?.Text != null)
            {
                awardsTitle.Text = LocalizedString.text_awards;
                awardsTitle.Visibility = ViewStates.Visible;
            }

            //Ranking title
            var rankingTitle = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.titleRankingLine);
            if (rankingTitle?.Text != null)
            {
                rankingTitle.Text = LocalizedString.text_ranking;
                rankingTitle.Visibility = ViewStates.Visible;
            }
            
            // statistics up
            var statsUp = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.smStatsUp);
            if (statsUp?.Text != null)
            {
                var setBind = new Binding<int, string>(VmSwimmerRaces, () => VmSwimmerRaces.UiPresentingStatsUp, statsUp, () => statsUp.Text, BindingMode.OneWay);
                holder.SaveBinding(statsUp, setBind);
            }
            var statsUpCardView = holder.FindCachedViewById<CardView>(LivetimingMedleyReader.Droid.Resource.Id.smStatsUpCardView);
            if(statsUpCardView != null)
            {
                // The card binding has no target property; WhenSourceChanges sets Visibility
                // itself whenever the flag changes.
                holder.SaveBinding(statsUpCardView, new Binding<bool, bool>(VmSwimmerRaces, () => VmSwimmerRaces.UiPresentingVisibleStatsUp, BindingMode.OneWay).WhenSourceChanges(() =>
                {
                    statsUpCardView.Visibility = VmSwimmerRaces.UiPresentingVisibleStatsUp ? ViewStates.Visible : ViewStates.Gone;
                }));
            }
            
            // statistics down
            var statsDown = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.smStatsDown);
            if (statsDown?.Text != null)
            {
                var setBind = new Binding<int, string>(VmSwimmerRaces, () => VmSwimmerRaces.UiPresentingStatsDown, statsDown, () => statsDown.Text, BindingMode.OneWay);
                holder.SaveBinding(statsDown, setBind);
            }
            var statsDownCardView = holder.FindCachedViewById<CardView>(LivetimingMedleyReader.Droid.Resource.Id.smStatsDownCardView);
            if(statsDownCardView != null)
            {
                holder.SaveBinding(statsDownCardView, new Binding<bool, bool>(VmSwimmerRaces, () => VmSwimmerRaces.UiPresentingVisibleStatsDown, BindingMode.OneWay).WhenSourceChanges(() =>
                {
                    statsDownCardView.Visibility = VmSwimmerRaces.UiPresentingVisibleStatsDown ? ViewStates.Visible : ViewStates.Gone;
                }));
            }
            
            // statistics flat
            var statsFlat = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.smStatsFlat);
            if (statsFlat?.Text != null)
            {
                var setBind = new Binding<int, string>(VmSwimmerRaces, () => VmSwimmerRaces.UiPresentingStatsFlat, statsFlat, () => statsFlat.Text, BindingMode.OneWay);
                holder.SaveBinding(statsFlat, setBind);
            }
            var statsFlatCardView = holder.FindCachedViewById<CardView>(LivetimingMedleyReader.Droid.Resource.Id.smStatsFlatCardView);
            if(statsFlatCardView != null)
            {
                holder.SaveBinding(statsFlatCardView, new Binding<bool, bool>(VmSwimmerRaces, () => VmSwimmerRaces.UiPresentingVisibleStatsFlat, BindingMode.OneWay).WhenSourceChanges(() =>
                {
                    statsFlatCardView.Visibility = VmSwimmerRaces.UiPresentingVisibleStatsFlat ? ViewStates.Visible : ViewStates.Gone;
                }));
            }
            
            // awards gold
            var awardsGold = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.smAwardGold);
            if (awardsGold?.Text != null)
            {
                var setBind = new Binding<int, string>(VmSwimmerRaces, () => VmSwimmerRaces.UiPresentingAwardsGold, awardsGold, () => awardsGold.Text, BindingMode.OneWay);
                holder.SaveBinding(awardsGold, setBind);
            }
            var awardsGoldCardView = holder.FindCachedViewById<CardView>(LivetimingMedleyReader.Droid.Resource.Id.smAwardGoldCardView);
            if(awardsGoldCardView != null)
            {
                holder.SaveBinding(awardsGoldCardView, new Binding<bool, bool>(VmSwimmerRaces, () => VmSwimmerRaces.UiPresentingVisibleAwardsGold, BindingMode.OneWay).WhenSourceChanges(() =>
                {
                    awardsGoldCardView.Visibility = VmSwimmerRaces.UiPresentingVisibleAwardsGold ? ViewStates.Visible : ViewStates.Gone;
                }));
            }
            
            // awards silver
            var awardsSilver = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.smAwardSilver);
            if (awardsSilver?.Text != null)
            {
                var setBind = new Binding<int, string>(VmSwimmerRaces, () => VmSwimmerRaces.UiPresentingAwardsSilver, awardsSilver, () => awardsSilver.Text, BindingMode.OneWay);
                holder.SaveBinding(awardsSilver, setBind);
            }
            var awardsSilverCardView = holder.FindCachedViewById<CardView>(LivetimingMedleyReader.Droid.Resource.Id.smAwardSilverCardView);
            if(awardsSilverCardView != null)
            {
                holder.SaveBinding(awardsSilverCardView, new Binding<bool, bool>(VmSwimmerRaces, () => VmSwimmerRaces.UiPresentingVisibleAwardsSilver, BindingMode.OneWay).WhenSourceChanges(() =>
                {
                    awardsSilverCardView.Visibility = VmSwimmerRaces.UiPresentingVisibleAwardsSilver ? ViewStates.Visible : ViewStates.Gone;
                }));
            }
            
            // awards bronze
            var awardsBronze = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.smAwardBronze);
            if (awardsBronze?.Text != null)
            {
                var setBind = new Binding<int, string>(VmSwimmerRaces, () => VmSwimmerRaces.UiPresentingAwardsBronze, awardsBronze, () => awardsBronze.Text, BindingMode.OneWay);
                holder.SaveBinding(awardsBronze, setBind);
            }
            var awardsBronzeCardView = holder.FindCachedViewById<CardView>(LivetimingMedleyReader.Droid.Resource.Id.smAwardBronzeCardView);
            if(awardsBronzeCardView != null)
            {
                holder.SaveBinding(awardsBronzeCardView, new Binding<bool, bool>(VmSwimmerRaces, () => VmSwimmerRaces.UiPresentingVisibleAwardsBronze, BindingMode.OneWay).WhenSourceChanges(() =>
                {
                    awardsBronzeCardView.Visibility = VmSwimmerRaces.UiPresentingVisibleAwardsBronze ? ViewStates.Visible : ViewStates.Gone;
                }));
            }
            
            // awards top 
            var awardsTop = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.smAwardTop);
            if (awardsTop?.Text != null)
            {
                var setBind = new Binding<int, string>(VmSwimmerRaces, () => VmSwimmerRaces.UiPresentingAwardsTop, awardsTop, () => awardsTop.Text, BindingMode.OneWay);
                holder.SaveBinding(awardsTop, setBind);
            }
            var awardsTopCardView = holder.FindCachedViewById<CardView>(LivetimingMedleyReader.Droid.Resource.Id.smAwardTopCardView);
            if(awardsTopCardView != null)
            {
                holder.SaveBinding(awardsTopCardView, new Binding<bool, bool>(VmSwimmerRaces, () => VmSwimmerRaces.UiPresentingVisibleAwardsTop, BindingMode.OneWay).WhenSourceChanges(() =>
                {
                    awardsTopCardView.Visibility = VmSwimmerRaces.UiPresentingVisibleAwardsTop ? ViewStates.Visible : ViewStates.Gone;
                }));
            }
            
            // ranked up
            var rankedUp = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.smRankedUp);
            if (rankedUp?.Text != null)
            {
                var setBind = new Binding<int, string>(VmSwimmerRaces, () => VmSwimmerRaces.UiPresentingRankedUp, rankedUp, () => rankedUp.Text, BindingMode.OneWay);
                holder.SaveBinding(rankedUp, setBind);
            }
            var rankedUpCardView = holder.FindCachedViewById<CardView>(LivetimingMedleyReader.Droid.Resource.Id.smRankedUpCardView);
            if(rankedUpCardView != null)
            {
                holder.SaveBinding(rankedUpCardView, new Binding<bool, bool>(VmSwimmerRaces, () => VmSwimmerRaces.UiPresentingVisibleRankedUp, BindingMode.OneWay).WhenSourceChanges(() =>
                {
                    rankedUpCardView.Visibility = VmSwimmerRaces.UiPresentingVisibleRankedUp ? ViewStates.Visible : ViewStates.Gone;
                }));
            }
            
            // ranked flat
            var rankedFlat = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.smRankedFlat);
            if (rankedFlat?.Text != null)
            {
                var setBind = new Binding<int, string>(VmSwimmerRaces, () => VmSwimmerRaces.UiPresentingRankedFlat, rankedFlat, () => rankedFlat.Text, BindingMode.OneWay);
                holder.SaveBinding(rankedFlat, setBind);
            }
            var rankedFlatCardView = holder.FindCachedViewById<CardView>(LivetimingMedleyReader.Droid.Resource.Id.smRankedFlatCardView);
            if(rankedFlatCardView?.TextAlignment != null)
            {
                holder.SaveBinding(rankedFlatCardView, new Binding<bool, bool>(VmSwimmerRaces, () => VmSwimmerRaces.UiPresentingVisibleRankedFlat, BindingMode.OneWay).WhenSourceChanges(() =>
                {
                    rankedFlatCardView.Visibility = VmSwimmerRaces.UiPresentingVisibleRankedFlat ? ViewStates.Visible : ViewStates.Gone;
                }));
            }
            
            // ranked down
            var rankedDown = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.smRankedDown);
            if (rankedDown?.Text != null)
            {
                var setBind = new Binding<int, string>(VmSwimmerRaces, () => VmSwimmerRaces.UiPresentingRankedDown, rankedDown, () => rankedDown.Text, BindingMode.OneWay);
                holder.SaveBinding(rankedDown, setBind);
            }
            var rankedDownCardView = holder.FindCachedViewById<CardView>(LivetimingMedleyReader.Droid.Resource.Id.smRankedDownCardView);
            if(rankedDownCardView != null)
            {
                holder.SaveBinding(rankedDownCardView, new Binding<bool, bool>(VmSwimmerRaces, () => VmSwimmerRaces.UiPresentingVisibleRankedDown, BindingMode.OneWay)
                    .WhenSourceChanges(() =>
                    {
                        rankedDownCardView.Visibility = VmSwimmerRaces.UiPresentingVisibleRankedDown ? ViewStates.Visible : ViewStates.Gone;
                    })); 
            }
            
            // The title text and its visibility are separate bindings. The visibility binding is
            // saved under a string key so that it does not replace the text binding saved under
            // the same view.
            var textViewTitle = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.presenting_race_view_title);
            if (textViewTitle?.Text != null)
            {
                holder.SaveBinding(textViewTitle, new Binding<string, string>(VmSwimmerRaces, () => VmSwimmerRaces.UiTitle, textViewTitle, () => textViewTitle.Text, BindingMode.OneWay));
                var setBindVisible = new Binding<bool, bool>(VmSwimmerRaces, () => VmSwimmerRaces.UiTitleVisible, BindingMode.OneWay);
                holder.SaveBinding("textViewTitleVisibility", setBindVisible.WhenSourceChanges(() =>
                {
                    textViewTitle.Visibility = VmSwimmerRaces.UiTitleVisible ? ViewStates.Visible : ViewStates.Gone;
                }));
            }
                
            // Same pattern for the sub-title, with its own string key for the visibility binding.
            var textViewSubTitle = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.presenting_race_view_sub_title);
            if (textViewSubTitle?.Text != null)
            {
                holder.SaveBinding(textViewSubTitle, new Binding<string, string>(VmSwimmerRaces, () => VmSwimmerRaces.UiSubTitle, textViewSubTitle, () => textViewSubTitle.Text, BindingMode.OneWay));
                var setBindVisible = new Binding<bool, bool>(VmSwimmerRaces, () => VmSwimmerRaces.UiSubTitleVisible, BindingMode.OneWay);
                holder.SaveBinding("textViewSubTitleVisibility", setBindVisible.WhenSourceChanges(() =>
                {
                    textViewSubTitle.Visibility = VmSwimmerRaces.UiSubTitleVisible ? ViewStates.Visible : ViewStates.Gone;
                }));
            }
        }

        /// <summary>
        /// Sets only the event text. It reads no fragment state and is static.
        /// </summary>
        private static void BindViewHolderPresentingItem(CachingTouchViewHolder holder, PresentingItem item, int position)
        {
            var presentListItemBodyEventText = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.eventText);
            if (presentListItemBodyEventText?.Text != null) presentListItemBodyEventText.Text = item.EventText;
        }
        /// <summary>
        /// Hides the header card when CollectionText is null or empty and shows it otherwise; for
        /// example, a group with empty text shows no card.
        /// </summary>
        private static void BindViewHolderPresentingGroupCollection(CachingTouchViewHolder holder, PresentingItemCollection item, int position)
        {
            var cardViewHeader = holder.FindCachedViewById<CardView>(LivetimingMedleyReader.Droid.Resource.Id.hi_cardView);
            if (cardViewHeader != null)
                cardViewHeader.Visibility = string.IsNullOrEmpty(item.CollectionText) ? ViewStates.Gone : ViewStates.Visible;

            var presentListItemHeaderCollectionText = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.hi_collectionText);
            if (presentListItemHeaderCollectionText?.Text != null) presentListItemHeaderCollectionText.Text = item.CollectionText;
        }
        
        /// <summary>
        /// Binds one lane row. Each bind creates fresh adapters over the item's Laps and Team
        /// lists. The nested lists open only when IsExpanded is set, which OnClickToggleExpand
        /// flips. The remaining views are filled from the item's left, middle and right text, image
        /// and visibility properties.
        /// </summary>
        private void BindViewHolderPresentingGroupItemCollection(CachingTouchViewHolder holder, PresentingLaneItem item, int position)
        {
            // This is used to find element during in logs.
            holder.ItemView.Tag = item.UId.ToString();

            var pLaneLapTimeItemCollectionAdapter = item.Laps.GetRecyclerAdapter(BindViewHolderPresentingLapTimes, Resource.Layout.presenting_race_list_item_collection_laptimes);

            var recyclerLaneLapTimesView = holder.FindCachedViewById<RecyclerView>(LivetimingMedleyReader.Droid.Resource.Id.recyclerViewLaneTimes);
            if (recyclerLaneLapTimesView != null)
            {
                // Portrait gives a four-column grid of lap collections. Landscape, or an
                // orientation that cannot be read, gives eight columns.
                using var grid = Activity.Resources?.Configuration?.Orientation == Android.Content.Res.Orientation.Portrait ? new GridLayoutManager(Activity, 4) : new GridLayoutManager(Activity, 8);
                recyclerLaneLapTimesView.SetLayoutManager(grid);
                recyclerLaneLapTimesView.SetAdapter(pLaneLapTimeItemCollectionAdapter);
                // Lap times show only when the item is expanded and has more lap entries than team
                // members. For example, 3 lap entries against 2 team names show when expanded,
                // while 2 against 2 stay hidden.
                recyclerLaneLapTimesView.Visibility = item.Laps.Count > item.Team.Count ? item.IsExpanded ? ViewStates.Visible : ViewStates.Gone : ViewStates.Gone;
            }

            var pTeamNameItemCollectionAdapter = item.Team.GetRecyclerAdapter(BindViewHolderPresentingTeamNames, Resource.Layout.presenting_race_list_item_collection_teamtimes);

            var recyclerTeamNamesView = holder.FindCachedViewById<RecyclerView>(LivetimingMedleyReader.Droid.Resource.Id.recyclerViewTeamTimes);
            if (recyclerTeamNamesView != null)
            {
                using var layoutManager = new LinearLayoutManager(Activity);
                recyclerTeamNamesView.SetLayoutManager(layoutManager);
                recyclerTeamNamesView.SetAdapter(pTeamNameItemCollectionAdapter);
                // Team names show only when the item is expanded and has at least one name.
                recyclerTeamNamesView.Visibility = item.Team.Count > 0 ? item.IsExpanded ? ViewStates.Visible : ViewStates.Gone : ViewStates.Gone;
            }

            var middleSeparatorLine = holder.FindCachedViewById<ConstraintLayout>(LivetimingMedleyReader.Droid.Resource.Id.lane_middleSeparatorLine);
            if (middleSeparatorLine != null)
                middleSeparatorLine.Visibility = item.ShowLaneIndicator ? ViewStates.Visible : ViewStates.Gone;

            // The lane text, left title, left detail and left image are filled in a chain: each
            // later view is touched only when the earlier text views exist and have non-null text.
            var laneNumberTextView = holder.FindCachedViewById<TextView>(Resource.Id.lane_laneIndicatorText);
            if (laneNumberTextView?.Text != null)
            {
                laneNumberTextView.Text = item.LaneIndicatorText;

                var titleTextView = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.lane_secondaryRank);
                if (titleTextView?.Text != null)
                {
                    titleTextView.Text = item.LeftTitleText;
                    titleTextView.Visibility = item.LeftTitleTextIsVisible ? ViewStates.Visible : ViewStates.Gone;
                    
                    var otherTextView = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.lane_secondaryRank2);
                    if (otherTextView?.Text != null)
                    {
                        otherTextView.Text = item.LeftDetailText;
                        otherTextView.Visibility = item.LeftDetailTextIsVisible ? ViewStates.Visible : ViewStates.Gone;
                        
                        var leftMedalImageView = holder.FindCachedViewById<ImageView>(LivetimingMedleyReader.Droid.Resource.Id.imageView12);
                        if (leftMedalImageView != null)
                        {
                            // A LeftImageNumber from 1 to 5 picks the left background image and
                            // the text color of both left texts. The color is black for every
                            // value except 3, which uses white. Any other number leaves the image
                            // and colors already on this recycled holder.
                            switch (item.LeftImageNumber)
                            {
                                case 1:
                                    leftMedalImageView.SetImageResource(LivetimingMedleyReader.Droid.Resource.Drawable.einzel_blue);
                                    titleTextView.SetTextColor(Android.Graphics.Color.Black);
                                    otherTextView.SetTextColor(Android.Graphics.Color.Black);
                                    break;
                        
                                case 2:
                                    leftMedalImageView.SetImageResource(LivetimingMedleyReader.Droid.Resource.Drawable.einzel_grey);
                                    titleTextView.SetTextColor(Android.Graphics.Color.Black);
                                    otherTextView.SetTextColor(Android.Graphics.Color.Black);
                                    break;
                        
                                case 3:
                                    leftMedalImageView.SetImageResource(LivetimingMedleyReader.Droid.Resource.Drawable.einzel_white);
                                    titleTextView.SetTextColor(Android.Graphics.Color.White);
                                    otherTextView.SetTextColor(Android.Graphics.Color.White);
                                    break;
                        
                                case 4:
                                    leftMedalImageView.SetImageResource(LivetimingMedleyReader.Droid.Resource.Drawable.staffel_grey);
                                    titleTextView.SetTextColor(Android.Graphics.Color.Black);
                                    otherTextView.SetTextColor(Android.Graphics.Color.Black);
                                    break;
                        
                                case 5:
                                    leftMedalImageView.SetImageResource(LivetimingMedleyReader.Droid.Resource.Drawable.staffel_blue);
                                    titleTextView.SetTextColor(Android.Graphics.Color.Black);
                                    otherTextView.SetTextColor(Android.Graphics.Color.Black);
                                    break;
                            }

                            leftMedalImageView.Visibility = item.LeftImageIsVisible ? ViewStates.Visible : ViewStates.Gone;
                        }
                    }
                }
            }

            var leftMedalImageImageView = holder.FindCachedViewById<ImageView>(LivetimingMedleyReader.Droid.Resource.Id.speicherMedal);
            if (leftMedalImageImageView != null)
            {
                // The number picks the medal drawable, and 0 or an unlisted number sets Gone. The
                // visibility set next overrides that, so LeftMedalImageIsVisible alone decides
                // whether the image shows.
                switch (item.LeftMedalImageNumber)
                {
                    case 0: leftMedalImageImageView.Visibility = ViewStates.Gone; break;
                    case 1: leftMedalImageImageView.SetImageResource(LivetimingMedleyReader.Droid.Resource.Drawable.award_r1); break;
                    case 2: leftMedalImageImageView.SetImageResource(LivetimingMedleyReader.Droid.Resource.Drawable.trophy_favorite); break;
                    case 3: leftMedalImageImageView.SetImageResource(LivetimingMedleyReader.Droid.Resource.Drawable.medal3); break;
                    case 4: leftMedalImageImageView.SetImageResource(LivetimingMedleyReader.Droid.Resource.Drawable.award_r3); break;
                    default: leftMedalImageImageView.Visibility = ViewStates.Gone; break;
                }

                leftMedalImageImageView.Visibility = item.LeftMedalImageIsVisible ? ViewStates.Visible : ViewStates.Gone;
            }

            var middleTitleTextView = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.mainRank);
            if (middleTitleTextView?.Text != null)
            {
                middleTitleTextView.Text = item.MiddleTitleText;
                middleTitleTextView.Visibility = item.MiddleTitleTextIsVisible ? ViewStates.Visible : ViewStates.Gone;
            }

            var middleDetailTextView = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.mainRank2);
            if (middleDetailTextView?.Text != null)
            {
                middleDetailTextView.Text = item.MiddleDetailText;
                middleDetailTextView.Visibility = item.MiddleDetailTextIsVisible ? ViewStates.Visible : ViewStates.Gone;
            }

            var middleDetailMiddleTextView = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.lane_secondaryTimeText);
            if (middleDetailMiddleTextView?.Text != null)
            {
                middleDetailMiddleTextView.Text = item.MiddleDetailMiddleText;
                middleDetailMiddleTextView.Visibility = item.MiddleDetailMiddleTextIsVisible ? ViewStates.Visible : ViewStates.Gone;
            }

            var middleDetailRightTextView = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.lane_timedetail_diff_text);
            if (middleDetailRightTextView?.Text != null)
            {
                middleDetailRightTextView.Text = item.MiddleDetailRightText;
                middleDetailRightTextView.Visibility = item.MiddleDetailRightTextIsVisible ? ViewStates.Visible : ViewStates.Gone;
                // Positive uses the timediffMinus color, PositiveLongTime uses timediffPlus, and
                // every other value uses timediffNone. GetColor resolves the resource through the
                // fragment's Context, so the fragment must be attached while rows bind.
                switch (item.MiddleDetailRightTextColor)
                {
                    case SwimmingTimeTxtColor.Positive:
                    {
                        middleDetailRightTextView.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(Context, LivetimingMedleyReader.Droid.Resource.Color.timediffMinus)));
                        break;
                    }
                    case SwimmingTimeTxtColor.PositiveLongTime:
                    {
                        middleDetailRightTextView.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(Context, LivetimingMedleyReader.Droid.Resource.Color.timediffPlus)));
                        break;
                    }
                    default:
                    {
                        middleDetailRightTextView.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(Context, LivetimingMedleyReader.Droid.Resource.Color.timediffNone)));
                        break;
                    }
                }
            }

            var rightImageImageView = holder.FindCachedViewById<ImageView>(LivetimingMedleyReader.Droid.Resource.Id.lane_differenceTimeImage);
            if (rightImageImageView != null)
            {
                // The drawable is always einzel_white; only its visibility varies by item.
                rightImageImageView.SetImageResource(LivetimingMedleyReader.Droid.Resource.Drawable.einzel_white);
                rightImageImageView.Visibility = item.RightImageIsVisible ? ViewStates.Visible : ViewStates.Gone;
            }

            // RightTitleText goes to the view whose id ends in rankbest_text, and RightDetailText
            // below goes to the one ending in rankbest_title.
            var rightTitleTextView = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.lane_timerankrecord_rankbest_text);
            if (rightTitleTextView?.Text != null)
            {
                rightTitleTextView.Text = item.RightTitleText;
                rightTitleTextView.Visibility = item.RightTitleTextIsVisible ? ViewStates.Visible : ViewStates.Gone;
            }

            var rightDetailTextView = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.lane_timerankrecord_rankbest_title);
            if (rightDetailTextView?.Text != null)
            {
                rightDetailTextView.Text = item.RightDetailText;
                rightDetailTextView.Visibility = item.RightDetailTextIsVisible ? ViewStates.Visible : ViewStates.Gone;
            }
        }
        /// <summary>
        /// Fills one team row with a name and a time. Neither view is null-checked, so the team
        /// layout must contain both ids.
        /// </summary>
        private void BindViewHolderPresentingTeamNames(GalaSoft.MvvmLight.Helpers.CachingViewHolder holder, PresentingTeamNameItem item, int position)
        {
            holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.tTeamName).Text = item.NameText;
            holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.tTeamResult).Text = item.TimeText;
        }
        /// <summary>
        /// Each lap collection gets its own vertical list of laps. This gives three list levels:
        /// lane row, grid of lap collections, then laps. A new adapter and layout manager are
        /// created on every bind.
        /// </summary>
        private void BindViewHolderPresentingLapTimes(GalaSoft.MvvmLight.Helpers.CachingViewHolder holder, PresentingLapTimeItemCollection item, int position)
        {
            var recyclerViewLapTimes = holder.FindCachedViewById<RecyclerView>(LivetimingMedleyReader.Droid.Resource.Id.recyclerViewLaps);

            var pLaneLapTimeItemAdapter = item.GetRecyclerAdapter(BindViewHolderPresentingLapTime,Resource.Layout.presenting_race_list_item_collection_laps);
            using var layoutManager = new LinearLayoutManager(Activity);
            recyclerViewLapTimes.SetLayoutManager(layoutManager);
            recyclerViewLapTimes.SetAdapter(pLaneLapTimeItemAdapter);
        }
        /// <summary>
        /// Sets the lap time, hides it when TimeTextIsVisible is false, and picks its color.
        /// Unknown, NotSwimming and Dsq share timediffInvalid. ShowDsqWithCode uses timediffDsqHeat
        /// in bold. Positive and PositiveLongTime match the lane row's colors, and any other value
        /// gets timediffNone.
        /// </summary>
        private void BindViewHolderPresentingLapTime(GalaSoft.MvvmLight.Helpers.CachingViewHolder holder, PresentingLapTimeItem item, int position)
        {
            // The result view is not null-checked, so the lap layout must contain it.
            var textViewResult = holder.FindCachedViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.textViewResult);

            textViewResult.Text = item.TimeText;
            textViewResult.Visibility = item.TimeTextIsVisible ? ViewStates.Visible :ViewStates.Gone;

            switch (item.TimeTextColor)
            {
                case SwimmingTimeTxtColor.Positive:
                {
                    textViewResult.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(Context, LivetimingMedleyReader.Droid.Resource.Color.timediffMinus)));
                    break;
                }
                case SwimmingTimeTxtColor.PositiveLongTime:
                {
                    textViewResult.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(Context, LivetimingMedleyReader.Droid.Resource.Color.timediffPlus)));
                    break;
                }
                case SwimmingTimeTxtColor.Unknown:
                {
                    textViewResult.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(Context, LivetimingMedleyReader.Droid.Resource.Color.timediffInvalid)));
                    break;
                }
                case SwimmingTimeTxtColor.NotSwimming:
                {
                    textViewResult.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(Context, LivetimingMedleyReader.Droid.Resource.Color.timediffInvalid)));
                    break;
                }
                case SwimmingTimeTxtColor.Dsq:
                {
                    textViewResult.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(Context, LivetimingMedleyReader.Droid.Resource.Color.timediffInvalid)));
                    break;
                }
                case SwimmingTimeTxtColor.ShowDsqWithCode:
                {
                    textViewResult.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(Context, LivetimingMedleyReader.Droid.Resource.Color.timediffDsqHeat)));
                    textViewResult.SetTypeface(textViewResult.Typeface, Android.Graphics.TypefaceStyle.Bold);
                    break;
                }
                default:
                {
                    textViewResult.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(Context, LivetimingMedleyReader.Droid.Resource.Color.timediffNone)));
                    break;
                }
            }
        }
        #endregion
        /// <summary>
        /// Toggles the lap and team lists of a clicked lane row. Clicks are ignored while the view
        /// model is busy, when no view is given, or when the clicked row is not a lane item.
        /// </summary>
        public void OnClickToggleExpand(int oldPosition, View oldView, int newPosition, View newView)
        {
            Logger.ModuleCalled(nameof(OnClickToggleExpand));
            if (newView == null)
            {
                return;
            }
            
            // While the view model reports busy, no row expands or collapses.
            if (VmSwimmerRaces.UiViewModelIsBussy)
            {
                return;
            }

            // The adapter position indexes the view model's flat collection directly, so both must
            // hold the same rows in the same order. ElementAt walks the collection from its start
            // to reach that position.
            var member = VmSwimmerRaces.PresentingFlatCollection.ElementAt(newPosition);
            if (member.GetType() != typeof(PresentingLaneItem))
            {
                return;
            }
            var laneItem = (PresentingLaneItem)member;
            if (laneItem != null)
            {
                // The flag is flipped on the item itself, so the state follows the data rather
                // than the recycled view, and the next bind opens or closes the lists to match.
                laneItem.IsExpanded = !laneItem.IsExpanded;
            }

            var pLaneLapTimeExpander = newView.FindViewById(LivetimingMedleyReader.Droid.Resource.Id.recyclerViewLaneTimes) as RecyclerView;
            var pTeamTimeExpander = newView.FindViewById(Resource.Id.recyclerViewTeamTimes) as RecyclerView;
            // Both lists are toggled together, following the item flag just flipped, so no rebind
            // is needed. Lap or team visibility rules from binding apply again only on the next
            // bind.
            if (pLaneLapTimeExpander != null && pTeamTimeExpander != null)
            {
                // Different setting on the accordions based on whether they are open or not
                if (laneItem?.IsExpanded == false)
                {
                    // Closing plays a 2000 ms animation on the lap list, then hides both lists
                    // right away.
                    var viewSlideUp = AnimationUtils.LoadAnimation(Activity, LivetimingMedleyReader.Droid.Resource.Animation.abc_slide_in_bottom);
                    if (viewSlideUp != null)
                    {
                        viewSlideUp.Reset();
                        viewSlideUp.Duration = 2000;
                        pLaneLapTimeExpander.ClearAnimation();
                        pLaneLapTimeExpander.StartAnimation(viewSlideUp);
                    }
                    pLaneLapTimeExpander.Visibility = ViewStates.Gone;
                    pTeamTimeExpander.Visibility = ViewStates.Gone;
                }
                else
                {
                    // Opening shows both lists first, then plays the animation on the lap list at
                    // its default duration.
                    pLaneLapTimeExpander.Visibility = ViewStates.Visible;
                    pTeamTimeExpander.Visibility = ViewStates.Visible;

                    var viewSlideDown = AnimationUtils.LoadAnimation(Activity, LivetimingMedleyReader.Droid.Resource.Animation.abc_slide_out_bottom);
                    if (viewSlideDown != null)
                    {
                        viewSlideDown.Reset();
                        pLaneLapTimeExpander.ClearAnimation();
                        pLaneLapTimeExpander.StartAnimation(viewSlideDown);
                    }
                }
            }
        }
        #endregion
    }
}
