/*
 * An Android fragment that shows the swimmer list from the swimmers view model in a RecyclerView.
 * It wires pull-to-refresh, a search box and a select-all checkbox in the options menu to that
 * view model, and rebinds rows whenever the filtered list or the awards data changes. Each row
 * shows a medal icon when the awards view model has a matching swimmer, and otherwise a gender and
 * favorite icon. Tapping a row opens or updates a races fragment for the chosen swimmers.
 * OnCreateOptionsMenu creates the search view and checkbox fields, and the pause, resume and
 * hidden handlers detach and reattach their events; bindings and subscriptions are kept until
 * OnDestroyView ends them.
 */
using GalaSoft.MvvmLight.Helpers;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using LivetimingHub.Helpers;
using LivetimingHub.ViewModels;
using Microsoft.Extensions.Logging;
using LivetimingMedleyReader.Droid.Helpers;
using AndroidX.AppCompat.Widget;
using System.Text.Json;
using LivetimingHub;
using AndroidX.AppCompat.App;
using LivetimingHub.Models;
using System.Collections.Generic;
using Xamarin.Essentials;
using System.Globalization;
using LivetimingHub.Resources;
using Microsoft.AppCenter.Analytics;
using SwimLaneLive.Client;
using DorriVia.Client.V3;
using DorriVia.Client.V3.ViewModels;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace LivetimingMedleyReader.Droid.Fragments
{
    /// <summary>
    /// Uses the fragment manager tags "SwimmersFragment" and "SwimmerRacesFragment" when it opens
    /// or reuses the races view in OnItemClick.
    /// </summary>
    public class SwimmersFragment : AndroidX.Fragment.App.Fragment, ISupportFragment
    {
        /// <summary>
        /// Bindings made in OnViewCreated and OnCreateOptionsMenu are collected here so
        /// OnDestroyView can detach every one of them.
        /// </summary>
        private readonly List<GalaSoft.MvvmLight.Helpers.Binding> _bindings = new List<GalaSoft.MvvmLight.Helpers.Binding>();
        /// <summary>
        /// Holds the Rx subscriptions to the list and data-loaded events; clearing it in
        /// OnDestroyView disposes them, which removes the event handlers through the FromEvent
        /// remove delegates.
        /// </summary>
        private readonly System.Reactive.Disposables.CompositeDisposable _subscriptions = new();
        private SearchView _searchView;
        private CheckBox _checkBoxAllItems;
        /// <summary>
        /// Filled by ParseBundle before the menu exists and copied onto the checkbox once
        /// OnCreateOptionsMenu creates it.
        /// </summary>
        private bool _checkBoxAllItemsChecked;
        private IMenuItem _checkBoxAllMenuItem;
        /// <summary>
        /// Resolved from the service provider when the fragment is constructed; the `as` cast gives
        /// null if the service is absent or of another type.
        /// </summary>
        private Microsoft.Extensions.Logging.ILogger<SwimmersFragment> Logger = StartUp.ServiceProvider.GetService(typeof(Microsoft.Extensions.Logging.ILogger<SwimmersFragment>)) as Microsoft.Extensions.Logging.ILogger<SwimmersFragment>;
        private ISwimmersViewModel VmSwimmers = StartUp.ServiceProvider.GetService(typeof(ISwimmersViewModel)) as ISwimmersViewModel;
        /// <summary>
        /// Set in OnViewCreated from whether the activity has a two_pane frame; OnItemClick uses it
        /// to pick the container and decide which fragments to hide.
        /// </summary>
        private bool _twoPanes = false;
        /// <summary>
        /// Holds the position of the last tapped row; the checkbox, favorite-image and search paths
        /// reset it to -1.
        /// </summary>
        private int _selected_row_index = -1;

        /// <summary>
        /// Looked up from the provider on every access rather than stored in a field.
        /// </summary>
        private static IAwardsMeetSwimmersViewModel AwardsMeetSwimmersViewModel => (IAwardsMeetSwimmersViewModel)DorriVia.Client.V3.ServicesConfigurationExtensions.ServiceProvider.GetService(typeof(IAwardsMeetSwimmersViewModel));

        /// <summary>
        /// The filter text lives in the view model, so it survives recreation of this fragment's
        /// view for as long as that view model instance lives.
        /// </summary>
        public string SearchText
        {
            get => VmSwimmers.SearchText;
            set => VmSwimmers.SearchText = value;
        }
        /// <summary>
        /// Reads the "SearchText" and "CheckBoxAllItems" keys that OnSaveInstanceState writes. A
        /// missing search key keeps the view model's current text, and a missing checkbox key
        /// leaves the field false.
        /// </summary>
        private void ParseBundle(Bundle bundle)
        {
            Logger.ModuleCalled(nameof(ParseBundle));
            
            if (bundle.GetString("SearchText") != null)
            {
                SearchText = bundle.GetString("SearchText");
            }            
            if (bundle.ContainsKey("CheckBoxAllItems"))
            {
                _checkBoxAllItemsChecked = bundle.GetBoolean("CheckBoxAllItems");
            }
        }
        private void SetToolbarIconState()
        {
            Logger.ModuleCalled(nameof(SetToolbarIconState));
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            Logger.ModuleCalled(nameof(OnCreate));
            base.OnCreate(savedInstanceState);
            this.Logger.LogDebug($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] OnCreateView");
            // Without this, OnCreateOptionsMenu is not called, and the search view and select-all
            // checkbox would never be created.
            HasOptionsMenu = true;
            // Saved instance state takes priority over the creation Arguments when the fragment is
            // recreated.
            ParseBundle(savedInstanceState ?? Arguments);

        }
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Logger.ModuleCalled(nameof(OnCreateView));
            // Returning null means there is no view, so OnViewCreated does not run.
            if (inflater is null)
            {
                return null;
            }
            // attachToRoot is false because the fragment manager attaches the returned view to the
            // container itself.
            return inflater.Inflate(Resource.Layout.swimmers_fragment, container, false);
        }
        public override void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
        {
            Logger.ModuleCalled(nameof(OnViewCreated));
            if (view is null)
            {
                return;
            }
            // The adapter is built over the FilteredSwimmers collection. BindViewHolderRoot fills
            // each row and OnItemClick handles taps. The closures below capture this local.
            var _swimmerCollectionItemAdapter = VmSwimmers
                .FilteredSwimmers
                .GetRecyclerAdapter(BindViewHolderRoot, Resource.Layout.item_swimmer, OnItemClick);
            var _refresher = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swiperefresh);
            if (_refresher != null)
            {
                // The spinner cycles through these four colors while refreshing.
                _refresher.SetColorSchemeResources(Resource.Color.blue,
                    Resource.Color.orange, Resource.Color.green, Resource.Color.purple);
                // Manual binding to refresh pulling from the list
                Observable.FromEventPattern(x => _refresher.Refresh += x, x => _refresher.Refresh -= x)
                    .Subscribe(async x =>
                    {
                        // When CanExecute is false the pull gesture is dropped here. The spinner
                        // is driven only by the busy binding below.
                        if (!VmSwimmers.RefreshAsyncCommand.CanExecute(null))
                        {
                            return;
                        }
                        // ConfigureAwait(true) resumes on the captured UI context after the
                        // command finishes.
                        await VmSwimmers.RefreshAsyncCommand.ExecuteAsync().ConfigureAwait(true);
                    });
                // Manual binding that control the refresher when bussy flag change.
                var refreshingBinding = VmSwimmers.SetBinding(() => VmSwimmers.UiViewModelIsBussy, _refresher, () => _refresher.Refreshing, BindingMode.OneWay);
                // One-way from UiViewModelIsBussy to Refreshing, so the spinner shows whenever the
                // view model is busy, whether the refresh started from a pull or from Refresh().
                _bindings.Add(refreshingBinding);
            }
            // Observers (to update ui on model's change)
            _subscriptions.Add(Observable.FromEventPattern<System.Collections.Specialized.NotifyCollectionChangedEventHandler, System.Collections.Specialized.NotifyCollectionChangedEventArgs>(
                    x => VmSwimmers.FilteredSwimmers.CollectionChanged += x,
                    x => VmSwimmers.FilteredSwimmers.CollectionChanged -= x)
                .Subscribe(e =>
                {
                    // Update list
                    MainThread.BeginInvokeOnMainThread(new Action(() =>
                    {
                        // Only Reset, Remove and Add cause a full rebind; Replace and Move actions
                        // are ignored. The work is posted to the main thread because adapter
                        // notifications must run on the UI thread.
                        if (e.EventArgs.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset ||
                            e.EventArgs.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove ||
                            e.EventArgs.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                        {
                            _swimmerCollectionItemAdapter?.NotifyDataSetChanged();
                        }
                    }));
                }));            
            // When the awards data finishes loading, all rows are rebound so BindViewHolderRoot
            // can find medals for rows drawn before the data arrived.
            _subscriptions.Add(Observable.FromEvent(x => AwardsMeetSwimmersViewModel.ViewModelDataLoaded += x, x => AwardsMeetSwimmersViewModel.ViewModelDataLoaded -= x)
                .Subscribe(e => {
                    MainThread.BeginInvokeOnMainThread(() => _swimmerCollectionItemAdapter?.NotifyDataSetChanged());
                }));

            var swimmersRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.itemsListSwimmers);
            if (swimmersRecyclerView != null)
            {
                using (var linearLayoutManager = new LinearLayoutManager(Activity))
                {
                    swimmersRecyclerView.SetLayoutManager(linearLayoutManager);
                    // The adapter is attached after the layout manager has been set on the same
                    // RecyclerView.
                    swimmersRecyclerView.SetAdapter(_swimmerCollectionItemAdapter);
                }
            }
            // The search is made on the activity rather than this fragment's view, because the
            // pane frames belong to the activity layout.
            _twoPanes = Activity.FindViewById<FrameLayout>(Resource.Id.two_pane) != null;            
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Logger.ModuleCalled(nameof(OnOptionsItemSelected));
            if (item is null)
            {
                return false;
            }

            // Sets every filtered swimmer to the checkbox state, or to false when the checkbox
            // does not exist. The loop walks a copy, so changes to FilteredSwimmers during the
            // loop do not break the enumeration.
            if (item.ItemId == Resource.Id.menu_checkbox_all)
            {
                foreach (var swimmer in VmSwimmers.FilteredSwimmers.ToList())
                {
                    swimmer.Selected = _checkBoxAllItems?.Checked ?? false;
                    // The command is started but not awaited, so the toggles for all swimmers run
                    // without waiting on each other.
                    VmSwimmers.ToggleCheckedSwimmerAsyncCommand.ExecuteAsync(swimmer);
                }
            }
            return base.OnOptionsItemSelected(item);
        }
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            Logger.ModuleCalled(nameof(OnCreateOptionsMenu));
            if (inflater is null || menu is null)
            {
                return;
            }
            inflater.Inflate(Resource.Menu.list_item_select_swimmers, menu);
            IMenuItem searchMenuItem = menu.FindItem(Resource.Id.menu_search);
            if (searchMenuItem != null)
            {
                // The action view must be the AndroidX SearchView; any other type leaves the field
                // as it was.
                _searchView = searchMenuItem.ActionView as SearchView;
            }
            if (_searchView != null)
            {
                // Removing before adding keeps exactly one subscription per event when the menu is
                // created more than once.
                _searchView.QueryTextChange -= SearchView_QueryTextChange;
                _searchView.QueryTextChange += SearchView_QueryTextChange;
                _searchView.QueryTextSubmit -= SearchView_QueryTextSubmit;
                _searchView.QueryTextSubmit += SearchView_QueryTextSubmit;
            }
            // CheckBox
            _checkBoxAllMenuItem = menu.FindItem(Resource.Id.menu_checkbox_all);
            if (_checkBoxAllMenuItem != null)
            {
                // The pattern variable shadows the field; it is copied to the field so the pause,
                // resume and hidden handlers can reach the checkbox.
                if (_checkBoxAllMenuItem.ActionView is CheckBox _checkBoxAllItems)
                {
                    this._checkBoxAllItems = _checkBoxAllItems;
                    _checkBoxAllItems.Click -= CheckBoxAllItems_Click;
                    _checkBoxAllItems.Click += CheckBoxAllItems_Click;
                    if (_checkBoxAllItems != null)
                    {
                        // The restored saved state is applied first; after that, the status
                        // binding below keeps the checkbox in step.
                        _checkBoxAllItems.Checked = _checkBoxAllItemsChecked;
                        // When CheckBoxAllItemsStatus changes, the checkbox is toggled on the main
                        // thread only if it differs. Toggle changes Checked without raising Click,
                        // so it does not run CheckBoxAllItems_Click again.
                        var checkBoxAllItemsStatusBinding = VmSwimmers.SetBinding(() => VmSwimmers.CheckBoxAllItemsStatus, BindingMode.OneWay)
                        .WhenSourceChanges(() =>
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                if (_checkBoxAllItems.Checked != VmSwimmers.CheckBoxAllItemsStatus)
                                {
                                    _checkBoxAllItems.Toggle();
                                }
                            });
                        });                        
                        _bindings.Add(checkBoxAllItemsStatusBinding);
                    }
                    // The select-all menu item is shown or hidden to follow
                    // CheckBoxAllItemsEnabled.
                    var checkBoxAllItemsEnabledBinding = VmSwimmers.SetBinding(() => VmSwimmers.CheckBoxAllItemsEnabled, BindingMode.OneWay)
                    .WhenSourceChanges(() => _checkBoxAllMenuItem.SetVisible(VmSwimmers.CheckBoxAllItemsEnabled)); 
                    _bindings.Add(checkBoxAllItemsEnabledBinding);
                }
            }
            base.OnCreateOptionsMenu(menu, inflater);            
        }
        private void CheckBoxAllItems_Click(object sender, EventArgs e)
        {            
            // The command gets the view model's CheckBoxAllItemsEnabled value as its parameter,
            // not the checkbox state. The resulting status comes back through the
            // CheckBoxAllItemsStatus binding.
            VmSwimmers.ToggleCheckedSwimmerListCommand.Execute(VmSwimmers.CheckBoxAllItemsEnabled);
        }

        private void SearchView_QueryTextSubmit(object sender, SearchView.QueryTextSubmitEventArgs e)
        {
            if (_searchView != null)
            {
                // Collapses the search box, then puts the submitted text back without submitting
                // it again. SetQuery also raises QueryTextChange, which writes the same text to
                // SearchText, so the filter stays in place.
                _searchView.OnActionViewCollapsed();
                _searchView.SetQuery(e.Query, false);
            }            
        }

        private void SearchView_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            // Each edit goes straight to the view model, which filters FilteredSwimmers from this
            // text.
            SearchText = e.NewText;
        }
        public override void OnHiddenChanged(bool hidden)
        {
            Logger.ModuleCalled(nameof(OnHiddenChanged));
            base.OnHiddenChanged(hidden);
            // Becomes hidden when OnItemClick hides this fragment. Hiding mirrors OnPause and
            // showing mirrors OnResume, so handlers and the view model's appear and disappear
            // state follow whichever change happens.
            if (hidden)
            {
                
                if (_searchView != null)
                {
                    _searchView.QueryTextChange -= SearchView_QueryTextChange;
                    _searchView.QueryTextSubmit -= SearchView_QueryTextSubmit;
                }
                if (_checkBoxAllItems != null)
                {
                    _checkBoxAllItems.Click -= CheckBoxAllItems_Click;
                }
                VmSwimmers.ViewModelDidDisappear();
            }
            else
            {
                AttachMenuHandlers();
                // Restoring the query after reattaching the handlers also sends the text back to
                // SearchText through QueryTextChange.
                _searchView?.SetQuery(SearchText, false);
                VmSwimmers.ViewModelDidAppear();
                // Load swimmers
                var meetInformationViewModel = (IMeetInformationViewModel)ServicesConfiguration.ServiceProvider.GetService(typeof(IMeetInformationViewModel));
                // The load is started but not awaited; its completion raises ViewModelDataLoaded,
                // and the subscription made in OnViewCreated then rebinds the rows.
                AwardsMeetSwimmersViewModel.LoadDataAsync(meetInformationViewModel.MeetItem.MedleyLivetimingPath);
            }
        }

        public override void OnPause()
        {
            Logger.ModuleCalled(nameof(OnPause));
            base.OnPause();
            if (_searchView != null)
            {
                _searchView.QueryTextChange -= SearchView_QueryTextChange;
                _searchView.QueryTextSubmit -= SearchView_QueryTextSubmit;
            }
            if (_checkBoxAllItems != null)
            {
                _checkBoxAllItems.Click -= CheckBoxAllItems_Click;
            }
            // Detaches the same handlers as the hidden branch of OnHiddenChanged, so a paused
            // fragment ignores menu events.
            VmSwimmers.ViewModelDidDisappear();

        }

        public override void OnResume()
        {
            Logger.ModuleCalled(nameof(OnResume));
            base.OnResume();
            // Order: the view model appears, the handlers are reattached, the checkbox is synced
            // from the view model status, the query is restored, and then the awards data is
            // reloaded for the current meet path.
            VmSwimmers.ViewModelDidAppear();
            AttachMenuHandlers();
            if (_checkBoxAllItems != null)
            {
                // The view model status, not the saved checkbox state, decides the checked state
                // on resume.
                _checkBoxAllItems.Checked = VmSwimmers.CheckBoxAllItemsStatus;
            }
            _searchView?.SetQuery(SearchText, false);
            // Load swimmers
            var meetInformationViewModel = (IMeetInformationViewModel)ServicesConfiguration.ServiceProvider.GetService(typeof(IMeetInformationViewModel));
            AwardsMeetSwimmersViewModel.LoadDataAsync(meetInformationViewModel.MeetItem.MedleyLivetimingPath);            
        }

        /// <summary>
        /// Attaches the search and select-all handlers that pause and hide remove, once each.
        /// </summary>
        private void AttachMenuHandlers()
        {
            // Each event is removed before it is added, so calling this many times still leaves a
            // single handler.
            if (_searchView != null)
            {
                _searchView.QueryTextChange -= SearchView_QueryTextChange;
                _searchView.QueryTextChange += SearchView_QueryTextChange;
                _searchView.QueryTextSubmit -= SearchView_QueryTextSubmit;
                _searchView.QueryTextSubmit += SearchView_QueryTextSubmit;
            }
            if (_checkBoxAllItems != null)
            {
                _checkBoxAllItems.Click -= CheckBoxAllItems_Click;
                _checkBoxAllItems.Click += CheckBoxAllItems_Click;
            }
        }

        public override void OnDestroyView()
        {
            Logger.ModuleCalled(nameof(OnDestroyView));
            base.OnDestroyView();            
            // The bindings and subscriptions end, so they no longer update views that are gone.
            _bindings?.ForEach(x => x.Detach());
            _bindings?.Clear();
            _subscriptions.Clear();           
            if (VmSwimmers != null)
            {
                // Resets the busy flag, so a view created later does not start with its spinner
                // bound to a stale busy state.
                VmSwimmers.UiViewModelIsBussy = false;
            }
        }
        public override void OnSaveInstanceState(Bundle outState)
        {
            Logger.ModuleCalled(nameof(OnSaveInstanceState));
            if (outState is null)
            {
                return;
            }            
            // These keys are the ones ParseBundle reads. The checkbox state is saved only after
            // the menu has created the checkbox.
            if (SearchText != null)
            {
                outState.PutString("SearchText", SearchText);            
            }
            if (_checkBoxAllItems != null)
            {
                outState.PutBoolean("CheckBoxAllItems", _checkBoxAllItems.Checked);
            }

            base.OnSaveInstanceState(outState);
        }
        private void BindViewHolderRoot(CachingViewHolder holder, SwimmerItem item, int position)
        {
            // Called by the adapter for each row shown; position is the index into
            // FilteredSwimmers that the click handlers later read back from the view tags.
            var textView = holder.FindCachedViewById<TextView>(Resource.Id.textview_swimmer_name);
            // An awards entry matches on first and last name ignoring case, with only the row's
            // names trimmed, and on an equal birth year; with several matches the first one wins.
            var swimmerAwardsInfo = AwardsMeetSwimmersViewModel.BestPerformanceTopSwimmers.FirstOrDefault(x=> x.SwimmerFirstName.ToLowerInvariant() == item.FirstName.Trim().ToLowerInvariant() && x.SwimmerLastName.ToLowerInvariant() == item.LastName.Trim().ToLowerInvariant() && x.SwimmerBirthYear == item.BirthYear);
            textView.Text = item.FullName ?? "";
            // A birth year of zero or less is left out, so only a positive year is appended in
            // parentheses after the full name.
            if (item.BirthYear > 0)
            {
                textView.Text += $" ({item.BirthYear.ToString()})";
            }
            var clubNameTextView = holder.FindCachedViewById<TextView>(Resource.Id.textview_swimmer_clubname);
            clubNameTextView.Text = item.SwimClubName;

            // The count appended is Events.Length divided by 10 with integer division: a length of
            // 25 shows 2 and a length of 9 shows 0.
            if (item.Events.Length > 8)
            {
                clubNameTextView.Text += $" ({(item.Events.Length / 10)} {LocalizedString.text_swimmers_count_events})";
            }
            var star = holder.FindCachedViewById<ImageView>(Resource.Id.imageview_swimmer_favorite);
            // A medal is shown only when an awards entry matched and LastName is not empty;
            // otherwise the gender and favorite icon below is used.
            if (swimmerAwardsInfo != null && item.LastName != string.Empty)
            {
                // Only the first category and its first award are used. The award text is
                // lowercased with spaces turned into underscores, so "Gold" becomes "gold".
                var awardCategory = swimmerAwardsInfo.AwardCategory.First().AwardCategory.ToLowerInvariant();
                var award = swimmerAwardsInfo.AwardCategory.First().Award.First().Award.Replace(" ", "_").ToLowerInvariant();
                // medalsResource stays 0 when the category or the award matches no case below, and
                // that value is still passed to SetImageResource.
                var medalsResource = 0;
                // Each of the five category codes maps gold, silver and bronze to its own
                // drawable; any other award text leaves the value at 0.
                switch (awardCategory)
                {
                    case "nm": switch (award)
                        {
                            case "gold":
                                medalsResource = Resource.Drawable.new_nm_gold;
                                break;
                            case "silver":
                                medalsResource = Resource.Drawable.new_nm_silver;
                                break;
                            case "bronze":
                                medalsResource = Resource.Drawable.new_nm_bronze;
                                break;
                            default:
                                break;
                        }
                        break;
                    case "nmjr": switch (award)
                        {
                            case "gold":
                                medalsResource = Resource.Drawable.new_nmjr_gold;
                                break;
                            case "silver":
                                medalsResource = Resource.Drawable.new_nmjr_silver;
                                break;
                            case "bronze":
                                medalsResource = Resource.Drawable.new_nmjr_bronze;
                                break;
                            default:
                                break;
                        }
                        break;
                    case "um": switch (award)
                        {
                            case "gold":
                                medalsResource = Resource.Drawable.new_um_gold;
                                break;
                            case "silver":
                                medalsResource = Resource.Drawable.new_um_silver;
                                break;
                            case "bronze":
                                medalsResource = Resource.Drawable.new_um_bronze;
                                break;
                            default:
                                break;
                        }
                        break;
                    case "amo": switch (award)
                        {
                            case "gold":
                                medalsResource = Resource.Drawable.new_amo_gold;
                                break;
                            case "silver":
                                medalsResource = Resource.Drawable.new_amo_silver;
                                break;
                            case "bronze":
                                medalsResource = Resource.Drawable.new_amo_bronze;
                                break;
                            default:
                                break;
                        }
                        break;
                    case "lamo": switch (award)
                        {
                            case "gold":
                                medalsResource = Resource.Drawable.new_lamo_gold;
                                break;
                            case "silver":
                                medalsResource = Resource.Drawable.new_lamo_silver;
                                break;
                            case "bronze":
                                medalsResource = Resource.Drawable.new_lamo_bronze;
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
                // A failure to set the image is logged as critical and does not stop the rest of
                // the row from binding.
                try
                {
                    star.SetImageResource(medalsResource);
                }
                catch (Exception ex)
                {
                    Logger.LogCritical(ex.Message);
                }                
            }
            else
            {
                // Gender 0 selects the man icons and -1 the woman icons, the active one when the
                // swimmer or their club is a favorite. Any other value shows technical_face.
                switch (item.Gender)
                {
                    case 0: if (item.Favorite || item.FavoriteSwimClub) { star.SetImageResource(Resource.Mipmap.man_active); } else { star.SetImageResource(Resource.Mipmap.man_inactive); };break;
                    case -1: if (item.Favorite || item.FavoriteSwimClub) { star.SetImageResource(Resource.Mipmap.woman_active); } else { star.SetImageResource(Resource.Mipmap.woman_inactive); }; break;
                    default: star.SetImageResource(Resource.Mipmap.technical_face); break;
                }
            }

            var starView = holder.FindCachedViewById<ImageView>(Resource.Id.imageview_swimmer_favorite) as Android.Views.View;
            // The tag carries the row position for the shared click handler. Removing before
            // adding keeps one handler on a recycled view.
            starView.Tag = position;
            starView.Click -= OnFavoriteImageClick;
            starView.Click += OnFavoriteImageClick;
            var cb = holder.FindCachedViewById<CheckBox>(Resource.Id.checkbox_swimmer_selected);
            cb.Tag = position;
            // The checkbox is toggled only when it differs from item.Selected. Toggle does not
            // raise Click, so rebinding does not fire OnCheckBoxCLicked.
            if (cb.Checked != item.Selected)
            {
                cb.Toggle();
            }
            cb.Click -= OnCheckBoxCLicked;
            cb.Click += OnCheckBoxCLicked;           
        }

        private void OnCheckBoxCLicked(object sender, EventArgs e)
        {
            _selected_row_index = -1;
            var cb = (CheckBox)sender;
            if (cb.Tag != null)
            {
                // The position saved in Tag during binding is used as the index into the current
                // FilteredSwimmers.
                var item = VmSwimmers.FilteredSwimmers[(int)cb.Tag];
                VmSwimmers.ToggleCheckedSwimmerAsyncCommand.ExecuteAsync(item);
                // item.Selected is read right after ExecuteAsync is started, not after the command
                // has completed.
                if (item.Selected)
                {
                    Analytics.TrackEvent("Swimmers", new Dictionary<string, string> {
                {"Total","Swimmer selected"},
                {"Swimmer selected",item.FullName }
            });
                }

            }
        }

        private void OnFavoriteImageClick(object sender, EventArgs e)
        {
            _selected_row_index = -1;
            // Taps on the favorite icon are ignored while the view model is busy.
            if (VmSwimmers.UiViewModelIsBussy)
            {
                return;
            }
            var image = (ImageView)sender;
            
            if (image.Tag != null)
            {
                var item = VmSwimmers.FilteredSwimmers[(int)image.Tag];
                VmSwimmers.ToggleFavoriteSwimmerAsyncCommand.ExecuteAsync(item);
                if (item.Favorite)
                {
                    Analytics.TrackEvent("Swimmers", new Dictionary<string, string> {
                {"Total","Swimmer marked favorite"},
                {"Swimmer marked favorite",item.FullName }
            });
                }

                var register = new LTMFirebaseIIDService();
                // The registration runs on a thread-pool task that is neither awaited nor
                // observed.
                _ = System.Threading.Tasks.Task.Run(() =>{ register.SendRegistrationToServer(""); });
            }

        }

        private void OnItemClick(int oldPosition, Android.Views.View oldView, int newPosition, Android.Views.View newView)
        {
            Logger.ModuleCalled(nameof(OnItemClick));
            try
            {
                var swimmersList = new List<SwimmerItem>();
                var clickedSwimmer = VmSwimmers.FilteredSwimmers[newPosition];
                _selected_row_index = newPosition;
                // If the tapped swimmer is selected, every selected swimmer in the filtered list
                // is sent; otherwise only the tapped one is. For example, with three selected
                // rows, tapping one of them sends all three, while tapping an unselected row sends
                // one.
                if (clickedSwimmer.Selected)
                {
                    foreach (var item in VmSwimmers.FilteredSwimmers.Where(x=>x.Selected).ToList())
                    {
                        swimmersList.Add(item);
                    }
                }
                else
                {
                    swimmersList.Add(clickedSwimmer);
                }

                // Ask to mark as favorite
                if (!LTMSettings.FavoriteSwimmers.Any() && !LTMSettings.IgnoreFavoriteSwimmerDialouge && swimmersList.Count == 1)
                {
                    using (AlertDialog.Builder builder = new AlertDialog.Builder(this.Context))
                    {
                        builder.SetTitle(LocalizedString.text_favorite_swimmers);
                        builder.SetMessage(string.Format(CultureInfo.InvariantCulture, LocalizedString.text_swimmers_faviorite_not_selected, clickedSwimmer.FullName));
                        builder.SetPositiveButton(LocalizedString.text_button_yes, (senderAlert, arg) =>
                        {
                            VmSwimmers.ToggleFavoriteSwimmerAsyncCommand.Execute(clickedSwimmer);
                        });

                        builder.SetNegativeButton(LocalizedString.text_button_no, (senderAlert, arg) =>
                        {

                        });

                        builder.SetNeutralButton(LocalizedString.text_button_never, (senderAlert, arg) =>
                        {
                            LTMSettings.IgnoreFavoriteSwimmerDialouge = true;
                        });

                        builder.Create().Show();
                    }
                }

                // Show race list
                if (!SupportFragmentManagerEx.ResurfaceFragment(Activity.SupportFragmentManager, "SwimmerRacesFragment", _twoPanes ? "SwimmersFragment" : string.Empty))
                {
                    var newListFragmentArguments = new Bundle();
                    // The swimmers go to the new fragment as camel-case JSON under "_swimmers";
                    // the title and subtitle are added only for a single swimmer.
                    newListFragmentArguments.PutString("_swimmers", JsonSerializer.Serialize(swimmersList, new JsonSerializerOptions() { PropertyNamingPolicy=JsonNamingPolicy.CamelCase }));
                    if (swimmersList.Count == 1) 
                    {
                        newListFragmentArguments.PutString("title", clickedSwimmer.FullName);
                        newListFragmentArguments.PutString("subTitle", clickedSwimmer.SwimClubName);
                    }
                    var newListFragment = new SwimmerRacesFragment { Arguments = newListFragmentArguments };
                    var transaction = Activity.SupportFragmentManager.BeginTransaction();
                    foreach (var s in Activity.SupportFragmentManager.Fragments.ToList())
                    {
                        // Hides every fragment, except that in two-pane mode the list tagged
                        // "SwimmersFragment" stays visible next to the races pane.
                        if (!_twoPanes || s.Tag != "SwimmersFragment")
                        {
                            transaction.Hide(s);
                        }
                    }
                    transaction.Add(_twoPanes ? Resource.Id.two_pane : Resource.Id.one_pane, newListFragment, "SwimmerRacesFragment");
                    // The back-stack entry lets Back reverse this transaction, which removes the
                    // races fragment and shows the hidden fragments again.
                    transaction.AddToBackStack("SwimmerRacesFragment");
                    transaction.Commit();

                }
                else
                {
                    // Get the fragment, it is cached
                    var swimmerRacesFragment = ((SwimmerRacesFragment)Activity.SupportFragmentManager.FindFragmentByTag("SwimmerRacesFragment"));
                    swimmerRacesFragment.SetMeetAndSwimmers(swimmersList);
                    if (swimmersList.Count == 1)
                    {
                        swimmerRacesFragment.SetTitles(clickedSwimmer.FullName, clickedSwimmer.SwimClubName);
                    }
                    else
                    {
                        // With several swimmers, the titles are cleared rather than left from an
                        // earlier single-swimmer selection.
                        swimmerRacesFragment.SetTitles(string.Empty, "");
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception while opening the races view is logged and swallowed, so a failed
                // tap leaves the list as it was.
                Logger.CriticalException(exc, nameof(OnItemClick));
            }
        }

        public void Refresh()
        {
            Logger.ModuleCalled(nameof(Refresh));
            // Applies the same CanExecute guard as pull-to-refresh; the refresh then runs on a
            // thread-pool task that is not awaited, and the busy binding shows its progress.
            if (!VmSwimmers.RefreshAsyncCommand.CanExecute(null))
            {
                return;
            }

            _= Task.Run(async () =>
            {
                await VmSwimmers.RefreshAsyncCommand.ExecuteAsync().ConfigureAwait(true);
            });
        }
        public void SetSearchText(string searchTextString)
        {
            Logger.ModuleCalled(nameof(SetSearchText));
            _selected_row_index = -1;
            // While the view model is busy the new text is dropped, so the filter keeps its
            // earlier value.
            if (VmSwimmers.UiViewModelIsBussy)
            {
                return;
            }
            SearchText = searchTextString;
        }
    }
}
