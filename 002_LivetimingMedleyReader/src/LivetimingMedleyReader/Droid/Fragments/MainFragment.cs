/*
 * Drives the main screen of the Android app. It shows a header with the meet location and pool
 * length, the organiser and the lane count, plus two lists: swim clubs and favourite swimmers. The
 * view models come from service providers. Rx subscriptions on their collections keep the count
 * labels, the card visibility and the list adapters up to date. Tapping a club or swimmer opens a
 * SwimmerRacesFragment tagged "SwimmerRacesFragment_main", or updates the existing one, in a
 * second container when the layout has two panes. Setup happens in OnViewCreated and teardown in
 * OnDestroyView; pull-to-refresh reloads meet events first, then swimmers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;

using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.CardView.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;

using GalaSoft.MvvmLight.Helpers;

using LivetimingHub;
using LivetimingHub.Helpers;
using LivetimingHub.Models;
using LivetimingHub.ViewModels;

using LivetimingMedleyReader.Droid.Helpers;

using Microsoft.AppCenter.Analytics;
using Microsoft.Extensions.Logging;

using MvvmHelpers;

using Xamarin.Essentials;

namespace LivetimingMedleyReader.Droid.Fragments
{
    public class MainFragment : Fragment, ISupportFragment
    {

        #region properties

        /// <summary>
        /// These fields are resolved from StartUp.ServiceProvider when the fragment object is
        /// constructed, so the provider must be ready before any MainFragment is created. The `as`
        /// casts leave null when a service is missing. OnViewCreated guards VmSwimmer against null,
        /// while the lifecycle, click and refresh members use it directly.
        /// </summary>
        private ILogger<MainFragment> Logger = (ILogger<MainFragment>)(StartUp.ServiceProvider.GetService(typeof(ILogger<MainFragment>)));
        private IMeetEventsViewModel VmMeetEvents = StartUp.ServiceProvider.GetService(typeof(IMeetEventsViewModel)) as IMeetEventsViewModel;
        private ISwimmersViewModel VmSwimmer = StartUp.ServiceProvider.GetService(typeof(ISwimmersViewModel)) as ISwimmersViewModel;
        /// <summary>
        /// Resolved on every access from ServicesConfiguration.ServiceProvider, a different
        /// provider from the fields above. Whether each access returns the same instance depends on
        /// how that provider registers the view model.
        /// </summary>
        private static IMeetInformationViewModel MeetInformationViewModel => (IMeetInformationViewModel)ServicesConfiguration.ServiceProvider.GetService(typeof(IMeetInformationViewModel));

        /// <summary>
        /// Both adapters are created in OnViewCreated and stay null until then, or if the label
        /// lookups there fail; later calls reach them through `?.` for that reason.
        /// </summary>
        private ObservableRecyclerAdapter<SwimClubItem, CachingViewHolder> _swimClubItemAdapter;
        private ObservableRecyclerAdapter<SwimmerItem, CachingViewHolder> _swimmerItemAdapter;
        /// <summary>
        /// Set at the end of OnViewCreated to true when the activity layout contains
        /// main_container. It decides which container receives SwimmerRacesFragment and whether the
        /// fragment tagged MainFragment stays visible.
        /// </summary>
        private bool _twoPanes;
        /// <summary>
        /// Holds the three collection-change subscriptions made in OnViewCreated. OnDestroyView
        /// calls Clear, which disposes and removes them but leaves the container usable, so a
        /// re-created view can add fresh subscriptions.
        /// </summary>
        private readonly System.Reactive.Disposables.CompositeDisposable _subscriptions = new();

        #endregion

        #region main

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Logger.ModuleCalled("OnCreateView");

            Logger.LogDebug($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}]  OnCreateView");

            // When there is no inflater or inflation yields null, the method returns null and no
            // view is created.
            var _view = inflater?.Inflate(Resource.Layout.mainfragment, container, false);
            if (_view == null)
            {
                return null;
            }

            // The organiser and lane-count labels are only blanked when the meet-name label exists
            // with non-null text. MeetInformationViewModel_ModelUpdated fills them with the same
            // nesting.
            if (_view.FindViewById<TextView>(Resource.Id.labelmeetname) is TextView _mainTextViewMeetname && _mainTextViewMeetname.Text != null)
            {
                _mainTextViewMeetname.Text = string.Empty;

                if (_view.FindViewById<TextView>(Resource.Id.labelmeetorganiser) is TextView _mainTextViewMeetorganiser && _mainTextViewMeetorganiser.Text != null)
                {
                    _mainTextViewMeetorganiser.Text = string.Empty;

                    if (_view.FindViewById<TextView>(Resource.Id.numberoflanes) is TextView _mainTextViewNumberoflanes && _mainTextViewNumberoflanes.Text != null)
                    {
                        _mainTextViewNumberoflanes.Text = string.Empty;
                    }
                }
            }

            return _view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            Logger.ModuleCalled("OnViewCreated");

            if (view == null)
                return;

            // Meetinfo
            if (!string.IsNullOrEmpty(MeetInformationViewModel.Id))
            {
                MeetInformationViewModel_ModelUpdated();
            }
            MeetInformationViewModel.ModelUpdated += MeetInformationViewModel_ModelUpdated;

            // Swimmer
            var _mainTextViewSwimmers = view.FindViewById<TextView>(Resource.Id.labelswimmersandswims);
            // All list wiring is nested under both count labels being found. If either is missing,
            // neither adapter is created and the favourites RecyclerView below receives a null
            // adapter.
            if (_mainTextViewSwimmers?.Text != null)
            {
                _mainTextViewSwimmers.Text = string.Empty;

                var _mainTextViewSwimClubs = view.FindViewById<TextView>(Resource.Id.labelswimclubssandswims);
                if (_mainTextViewSwimClubs?.Text != null)
                {
                    _mainTextViewSwimClubs.Text = string.Empty;

                    if (VmSwimmer is not null)
                    {
                        // The count is taken before the adapter exists. Clubs that are already
                        // loaded raise no further collection-change event, so the labels must be
                        // filled right away in that case.
                        var _alreadyInitializedSwimclub = VmSwimmer.SwimClubs?.Count > 0;
                        _swimClubItemAdapter = VmSwimmer.SwimClubs.GetRecyclerAdapter(BindViewHolderRoot, Resource.Layout.item_root_view, OnItemClick);

                        var _recyclerViewSwimclub = view.FindViewById<RecyclerView>(Resource.Id.recyclerswimclubsview);
                        if (_recyclerViewSwimclub is not null)
                        {
                            using var _layoutManager = new LinearLayoutManager(this.Activity);

                            _recyclerViewSwimclub.SetLayoutManager(_layoutManager);
                            _recyclerViewSwimclub.SetAdapter(_swimClubItemAdapter);

                        }

                        // Click positions from this adapter are used as indexes into
                        // FavoriteSwimmers in OnSwimmerItemClick, so it must stay bound to that
                        // same collection.
                        _swimmerItemAdapter = VmSwimmer.FavoriteSwimmers.GetRecyclerAdapter(BindSwimmerViewHolderRoot, Resource.Layout.item_swimmer_view, OnSwimmerItemClick);

                        // The label texts are posted to the main thread, the same way the change
                        // handlers below update them.
                        if (_alreadyInitializedSwimclub)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                // swimmer label
                                _mainTextViewSwimmers.Text = string.Format(CultureInfo.InvariantCulture, LivetimingHub.Resources.LocalizedString.text_swimmers_count_gender, VmSwimmer.FilteredSwimmers.Where(p => p.BirthYear > 0).Count().ToString(CultureInfo.InvariantCulture), VmSwimmer.FilteredSwimmers.Where(p => p.BirthYear > 0 && p.Gender == -1).Count().ToString(CultureInfo.InvariantCulture), VmSwimmer.FilteredSwimmers.Where(p => p.BirthYear > 0 && p.Gender == 0).Count().ToString(CultureInfo.InvariantCulture));
                                // swimclub label
                                _mainTextViewSwimClubs.Text = $"{VmSwimmer.FilteredSwimmers.GroupBy(p => p.SwimClubName).Count()} / {VmSwimmer.SwimClubs.Sum(x => x.Swims)}";
                            });
                        }
                    }

                    var _mainCardViewSwimclub = view.FindViewById<CardView>(Resource.Id.card_view_swimclub);
                    var _mainCardViewFavoriteSwimmer = view.FindViewById<CardView>(Resource.Id.card_view_favorite_swimer);
                    if (_mainCardViewFavoriteSwimmer is not null)
                    {
                        _mainCardViewFavoriteSwimmer.Visibility = (VmSwimmer != null && !VmSwimmer.FavoriteSwimmers.Any()) ? ViewStates.Gone : ViewStates.Visible;

                        if (_mainCardViewSwimclub is not null)
                        {
                            _mainCardViewSwimclub.Visibility = (VmSwimmer != null && !VmSwimmer.SwimClubs.Any()) ? ViewStates.Gone : ViewStates.Visible;

                            // The subscriptions below capture the label and card views found
                            // above, so they must be disposed before those views go away.
                            if (VmSwimmer is not null && VmSwimmer.SwimClubs is not null)
                            {
                                // Cast to ObservableCollection because CollectionChanged is needed
                                // here. If the view model exposes another collection type, the
                                // cast gives null and the add-handler throws when subscribing. The
                                // three subscriptions end with the view (OnDestroyView).
                                _subscriptions.Add(Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                                        x => (VmSwimmer.FilteredSwimmers as ObservableCollection<SwimmerItem>).CollectionChanged += x, x => (VmSwimmer.FilteredSwimmers as ObservableCollection<SwimmerItem>).CollectionChanged -= x)
                                    .Subscribe(e =>
                                        MainThread.BeginInvokeOnMainThread(() =>
                                        {
                                            // Only Add, Remove and Reset trigger work; Move and
                                            // Replace change no counts. The swimmer label uses the
                                            // same formula as the initial fill. Example: 10
                                            // filtered swimmers, 8 of them with BirthYear > 0, of
                                            // which 5 have Gender -1 and 3 have Gender 0, give the
                                            // arguments "8", "5", "3". The club label is left
                                            // alone here.
                                            if (e.EventArgs.Action == NotifyCollectionChangedAction.Remove || e.EventArgs.Action == NotifyCollectionChangedAction.Add || e.EventArgs.Action == NotifyCollectionChangedAction.Reset)
                                            {
                                                if (VmSwimmer is null)
                                                {
                                                    return;
                                                }
                                                _mainTextViewSwimmers.Text = string.Format(CultureInfo.InvariantCulture, LivetimingHub.Resources.LocalizedString.text_swimmers_count_gender, VmSwimmer.FilteredSwimmers.Where(p => p.BirthYear > 0).Count().ToString(CultureInfo.InvariantCulture), VmSwimmer.FilteredSwimmers.Where(p => p.BirthYear > 0 && p.Gender == -1).Count().ToString(CultureInfo.InvariantCulture), VmSwimmer.FilteredSwimmers.Where(p => p.BirthYear > 0 && p.Gender == 0).Count().ToString(CultureInfo.InvariantCulture));
                                                if (_mainCardViewFavoriteSwimmer is not null)
                                                {
                                                    // Both cards are re-evaluated because a filter
                                                    // change can go together with changes to the
                                                    // favourites or clubs.
                                                    _mainCardViewFavoriteSwimmer.Visibility = VmSwimmer.FavoriteSwimmers.Any() ? ViewStates.Visible : ViewStates.Gone;
                                                }
                                                if (_mainCardViewSwimclub is not null)
                                                {
                                                    _mainCardViewSwimclub.Visibility = VmSwimmer.SwimClubs.Any() ? ViewStates.Visible : ViewStates.Gone;
                                                }
                                            }
                                        })));

                                _subscriptions.Add(Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                                        x => (VmSwimmer.FavoriteSwimmers as ObservableCollection<SwimmerItem>).CollectionChanged += x, x => (VmSwimmer.FavoriteSwimmers as ObservableCollection<SwimmerItem>).CollectionChanged -= x)
                                    .Subscribe(e =>
                                        MainThread.BeginInvokeOnMainThread(() =>
                                        {
                                            // A favourites change shows or hides the favourites
                                            // card and rebinds the whole favourites list. The
                                            // inner call queues that work once more on the main
                                            // thread.
                                            if (e.EventArgs.Action == NotifyCollectionChangedAction.Remove || e.EventArgs.Action == NotifyCollectionChangedAction.Add || e.EventArgs.Action == NotifyCollectionChangedAction.Reset)
                                            {
                                                MainThread.BeginInvokeOnMainThread(() =>
                                                {
                                                    if (_mainCardViewFavoriteSwimmer is not null)
                                                    {
                                                        _mainCardViewFavoriteSwimmer.Visibility = (VmSwimmer != null && !VmSwimmer.FavoriteSwimmers.Any()) ? ViewStates.Gone : ViewStates.Visible;
                                                    }
                                                    _swimmerItemAdapter?.NotifyDataSetChanged();
                                                });
                                            }
                                        })));

                                _subscriptions.Add(Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                                        x => (VmSwimmer.SwimClubs as ObservableCollection<SwimClubItem>).CollectionChanged += x, x => (VmSwimmer.SwimClubs as ObservableCollection<SwimClubItem>).CollectionChanged -= x)
                                    .Subscribe(e =>
                                        MainThread.BeginInvokeOnMainThread(() =>
                                        {
                                            // A club-collection change updates the club card, the
                                            // label and the club list. Here the label shows only
                                            // the distinct club count without the "/ swims" part
                                            // used at setup, e.g. "3". It becomes empty when
                                            // VmSwimmer is null.
                                            if (e.EventArgs.Action == NotifyCollectionChangedAction.Remove || e.EventArgs.Action == NotifyCollectionChangedAction.Add || e.EventArgs.Action == NotifyCollectionChangedAction.Reset)
                                            {
                                                MainThread.BeginInvokeOnMainThread(() =>
                                                {
                                                    if (_mainCardViewSwimclub is not null)
                                                    {
                                                        _mainCardViewSwimclub.Visibility = (VmSwimmer != null && !VmSwimmer.SwimClubs.Any()) ? ViewStates.Gone : ViewStates.Visible;
                                                    }
                                                    _mainTextViewSwimClubs.Text = VmSwimmer?.FilteredSwimmers.GroupBy(p => p.SwimClubName).Count().ToString(CultureInfo.InvariantCulture) ?? string.Empty;
                                                    _swimClubItemAdapter?.NotifyDataSetChanged();
                                                });
                                            }
                                        })));
                            }
                        }
                    }
                }
            }

            // The favourites list uses _swimmerItemAdapter, which is null if the label branch
            // above was skipped.
            var _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerview);
            if (_recyclerView is not null)
            {
                // Use a layout manager to position the swims within it
                using var _layoutManager = new LinearLayoutManager(this.Activity);

                // Plug the layout into the adapter view
                _recyclerView.SetLayoutManager(_layoutManager);

                // Plug the adapter into the adapter view
                _recyclerView.SetAdapter(_swimmerItemAdapter);
            }

            var _refresher = view.FindViewById<SwipeRefreshLayout>(Resource.Id.refresher);

            if (_refresher is not null)
            {
                // The colours the refresh spinner cycles through while it turns.
                _refresher.SetColorSchemeResources(new int[]
                {
                    Resource.Color.indigo_500,
                    Resource.Color.pink_500,
                    Resource.Color.orange_400,
                    Resource.Color.deep_purple_400
                });

                // Each pull gesture runs RefreshAsync. ConfigureAwait(true) keeps the continuation
                // on the captured context.
                Observable.FromEventPattern(x => _refresher.Refresh += x, x => _refresher.Refresh -= x)
                    .Subscribe(async c => await RefreshAsync().ConfigureAwait(true));
            }

            
            // TwoPanes?
            _twoPanes = Activity.FindViewById<FrameLayout>(Resource.Id.main_container) is not null;
        }

        /// <summary>
        /// ViewModelDidAppear is called after the base call, paired with ViewModelDidDisappear in
        /// OnPause, so the view model is told when the screen becomes visible or hidden.
        /// </summary>
        public override void OnResume()
        {
            Logger.ModuleCalled("OnResume");

            base.OnResume();

            VmSwimmer.ViewModelDidAppear();
        }

        public override void OnPause()
        {
            Logger.ModuleCalled("OnPause");

            base.OnPause();

            VmSwimmer.ViewModelDidDisappear();
        }

        /// <summary>
        /// Detaches the ModelUpdated handler and disposes the collection subscriptions, so no
        /// callback touches the views of a destroyed layout.
        /// </summary>
        public override void OnDestroyView()
        {
            Logger.ModuleCalled("OnDestroyView");
            base.OnDestroyView();
            MeetInformationViewModel.ModelUpdated -= MeetInformationViewModel_ModelUpdated;
            _subscriptions.Clear();
        }

        #endregion

        #region helper

        /// <summary>
        /// Runs the update on the main thread. It returns when View is null by the time the posted
        /// action runs, for example after the view was destroyed.
        /// </summary>
        void MeetInformationViewModel_ModelUpdated()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (View == null)
                    return;

                if (View.FindViewById<TextView>(Resource.Id.labelmeetname) is TextView _mainTextViewMeetname && _mainTextViewMeetname.Text != null)
                {
                    // PoolSize 3 appends ", 25m", 4 appends ", 50m", and any other value shows the
                    // location alone; a location "X" with PoolSize 4 reads "X, 50m".
                    if (MeetInformationViewModel.PoolSize == 3)
                    {
                        _mainTextViewMeetname.Text = MeetInformationViewModel.MeetLocation + ", 25m";
                    }
                    else if (MeetInformationViewModel.PoolSize == 4)
                    {
                        _mainTextViewMeetname.Text = MeetInformationViewModel.MeetLocation + ", 50m";
                    }
                    else
                    {
                        _mainTextViewMeetname.Text = MeetInformationViewModel.MeetLocation;
                    }

                    if (View.FindViewById<TextView>(Resource.Id.labelmeetorganiser) is TextView _mainTextViewMeetorganiser && _mainTextViewMeetorganiser.Text != null)
                    {
                        _mainTextViewMeetorganiser.Text = MeetInformationViewModel.MeetOrganizer;

                        if (View.FindViewById<TextView>(Resource.Id.numberoflanes) is TextView _mainTextViewNumberoflanes && _mainTextViewNumberoflanes.Text != null)
                        {
                            // The lane count is formatted with the invariant culture, so digits do
                            // not depend on the device locale.
                            _mainTextViewNumberoflanes.Text = MeetInformationViewModel.NumberOfLanes.ToString(CultureInfo.InvariantCulture);
                        }
                    }
                }
            });
        }

        #region Favoriten

        /// <summary>
        /// Opens, or updates, the race view for the tapped favourite swimmer. newPosition indexes
        /// FavoriteSwimmers directly, and the swimmer is wrapped in a one-item list.
        /// </summary>
        void OnSwimmerItemClick(int oldPosition, View oldView, int newPosition, View newView)
        {
            Logger.ModuleCalled("OnSwimmerItemClick");

            var _swimmerItems = new List<SwimmerItem>();
            _selected_row_index = newPosition;
            var _swimmerItem = VmSwimmer.FavoriteSwimmers[newPosition];
            _swimmerItems.Add(_swimmerItem);

            // When ResurfaceFragment returns false, a new SwimmerRacesFragment is built and added.
            // Otherwise the fragment with that tag is fetched and given the new swimmer. The
            // second argument is nameof(MainFragment) in two-pane mode and empty otherwise.
            if (!this.Activity.SupportFragmentManager.ResurfaceFragment("SwimmerRacesFragment_main", _twoPanes ? nameof(MainFragment) : string.Empty))
            {
                // start SwimmerRacesFragment
                Bundle _bundle = new Bundle();
                // The swimmers are passed as camelCase JSON under "_swimmers". The title and
                // subtitle come from the same item.
                _bundle.PutString("_swimmers", JsonSerializer.Serialize(_swimmerItems, new JsonSerializerOptions() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase }));
                // Only one item is ever added above, so this branch always runs here.
                if (_swimmerItems.Count == 1)
                {
                    _bundle.PutString("title", _swimmerItem.FullName);
                    _bundle.PutString("subTitle", _swimmerItem.SwimClubName);
                }
                var _swimmerRacesFragment = new SwimmerRacesFragment
                {
                    Arguments = _bundle,
                };

                var _fragmentTransaction = this.Activity.SupportFragmentManager.BeginTransaction();

                // ToList takes a snapshot of the fragment list before hiding. In single-pane mode
                // every fragment is hidden; in two-pane mode the one tagged MainFragment stays
                // visible beside the detail pane.
                foreach (var fragment in (this.Activity.SupportFragmentManager.Fragments).ToList())
                {
                    if (!_twoPanes || fragment.Tag != nameof(MainFragment))
                    {
                        _fragmentTransaction.Hide(fragment);
                    }
                }

                _fragmentTransaction.Add(_twoPanes ? Resource.Id.main_container : Resource.Id.fragment_container, _swimmerRacesFragment, "SwimmerRacesFragment_main");
                // Putting the transaction on the back stack lets Back remove the race fragment and
                // show the hidden fragments again.
                _fragmentTransaction.AddToBackStack("SwimmerRacesFragment_main");
                _fragmentTransaction.Commit();
            }
            else
            {
                // The cast assumes the fragment under this tag is a SwimmerRacesFragment, as added
                // in the branch above.
                var _swimmerRacesFragment = (SwimmerRacesFragment)this.Activity.SupportFragmentManager.FindFragmentByTag("SwimmerRacesFragment_main");
                _swimmerRacesFragment.SetMeetAndSwimmers(_swimmerItems);
                _swimmerRacesFragment.SetTitles(_swimmerItem.FullName, _swimmerItem.SwimClubName);
            }

            // Both lists are rebound after navigation so their rows are drawn again.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _swimmerItemAdapter?.NotifyDataSetChanged();
                _swimClubItemAdapter?.NotifyDataSetChanged();
            });
        }


        /// <summary>
        /// The name gets the birth year appended when it is positive, e.g. "Name (2008)". Female
        /// and male swimmers get a blue icon when they or their club are favourites and a grey one
        /// otherwise. Every other Gender value gets the relay icon.
        /// </summary>
        private void BindSwimmerViewHolderRoot(CachingViewHolder holder, SwimmerItem item, int position)
        {
            Logger.ModuleCalled("BindSwimmerViewHolderRoot");

            var _rootviewswimmername = holder.FindCachedViewById<TextView>(Resource.Id.rootviewswimmername);
            _rootviewswimmername.Text = item.FullName;
            if (item.BirthYear > 0)
            {
                _rootviewswimmername.Text += $" ({item.BirthYear})";
            }

            var _rootviewImage = holder.FindCachedViewById<ImageView>(Resource.Id.rootviewImage);
            if (item.Gender == Gender.F)
            {
                if (item.Favorite || item.FavoriteSwimClub)
                {
                    _rootviewImage.SetImageResource(Resource.Drawable.Female_Blue64);
                }
                else
                {
                    _rootviewImage.SetImageResource(Resource.Drawable.Female_Grey64);
                }
            }
            else if (item.Gender == Gender.M)
            {
                if (item.Favorite || item.FavoriteSwimClub)
                {
                    _rootviewImage.SetImageResource(Resource.Drawable.Male_Blue64);
                }
                else
                {
                    _rootviewImage.SetImageResource(Resource.Drawable.Male_Grey64);
                }
            }
            else
            {
                _rootviewImage.SetImageResource(Resource.Drawable.disciplines_relay64);
            }

            var _rootviewimageviewSwimmer = holder.FindCachedViewById<ImageView>(Resource.Id.rootviewImage);
            // The position is stored in the Tag of the image and the checkbox, so the row can be
            // identified from the view itself. The checkbox stays hidden but mirrors
            // item.Selected.
            _rootviewimageviewSwimmer.Tag = position;

            var _rootviewSwimmerCheckbox = holder.FindCachedViewById<CheckBox>(Resource.Id.rootviewSwimmerCheckbox);
            _rootviewSwimmerCheckbox.Visibility = ViewStates.Gone;
            _rootviewSwimmerCheckbox.Tag = position;
            _rootviewSwimmerCheckbox.Checked = item.Selected;
        }

        #endregion

        #region ItemClick

        /// <summary>
        /// Binds one club row: the name, cleared nation and image texts, and the total swimmer
        /// count Female + Male, e.g. 4 + 6 shows "10".
        /// </summary>
        private void BindViewHolderRoot(CachingViewHolder holder, SwimClubItem item, int position)
        {
            holder.FindCachedViewById<TextView>(Resource.Id.rootviewName).Text = item.Name;
            holder.FindCachedViewById<TextView>(Resource.Id.rootviewNation).Text = string.Empty;
            holder.FindCachedViewById<TextView>(Resource.Id.rootviewImageView).Text = string.Empty;
            holder.FindCachedViewById<TextView>(Resource.Id.rootviewCountTotal).Text = $@"{item.Female + item.Male}";
        }

        /// <summary>
        /// Works like OnSwimmerItemClick but for a club. It indexes SwimClubs by newPosition and
        /// passes the club as JSON under "_swimClubs" with an empty subtitle. It also records the
        /// chosen club name as an analytics event.
        /// </summary>
        void OnItemClick(int oldPosition, View oldView, int newPosition, View newView)
        {
            Logger.ModuleCalled("OnItemClick");

            _selected_row_index = newPosition;
            var _swimClubItems = new List<SwimClubItem>();
            var _swimClubItem = VmSwimmer.SwimClubs[newPosition];
            _swimClubItems.Add(_swimClubItem);

            if (!this.Activity.SupportFragmentManager.ResurfaceFragment("SwimmerRacesFragment_main", _twoPanes ? nameof(MainFragment) : string.Empty))
            {
                // start SwimmerRacesFragment
                Bundle _bundle = new Bundle();
                _bundle.PutString("_swimClubs", JsonSerializer.Serialize(_swimClubItems, new JsonSerializerOptions() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase }));
                _bundle.PutString("title", _swimClubItem.Name);
                _bundle.PutString("subTitle", string.Empty);
                var _swimmerRacesFragment = new SwimmerRacesFragment
                {
                    Arguments = _bundle,
                };

                var _fragmentTransaction = this.Activity.SupportFragmentManager.BeginTransaction();
                foreach (var fragment in (this.Activity.SupportFragmentManager.Fragments).ToList())
                {
                    if (!_twoPanes || fragment.Tag != nameof(MainFragment))
                    {
                        _fragmentTransaction.Hide(fragment);
                    }
                }

                _fragmentTransaction.Add(_twoPanes ? Resource.Id.main_container : Resource.Id.fragment_container, _swimmerRacesFragment, "SwimmerRacesFragment_main");
                _fragmentTransaction.AddToBackStack("SwimmerRacesFragment_main");
                _fragmentTransaction.Commit();
            }
            else
            {
                var _swimmerRacesFragment = (SwimmerRacesFragment)this.Activity.SupportFragmentManager.FindFragmentByTag("SwimmerRacesFragment_main");
                _swimmerRacesFragment.SetMeetAndSwimClub(_swimClubItems);
                _swimmerRacesFragment.SetTitles(_swimClubItem.Name, "");
            }

            // The event is sent in both branches, after the race view was created or updated.
            Analytics.TrackEvent("Main", new Dictionary<string, string>
            {
                { "Category", "SwimClub selected" },
                { "SwimClub selected", _swimClubItem.Name },
            });

            MainThread.BeginInvokeOnMainThread(() => _swimClubItemAdapter?.NotifyDataSetChanged());
            MainThread.BeginInvokeOnMainThread(() => _swimmerItemAdapter?.NotifyDataSetChanged());
        }

        #endregion

        #region searchtext

        public void SetSearchText(string searchTextString)
        {
            Logger.ModuleCalled("SetSearchText");
        }

        #endregion

        #region Refresher

        private int _selected_row_index;

        /// <summary>
        /// Starts RefreshAsync on a thread-pool task and returns without waiting for it.
        /// </summary>
        public void Refresh()
        {
            _ = Task.Run(async () => await RefreshAsync().ConfigureAwait(true));
        }

        /// <summary>
        /// Returns early when either refresh command reports it cannot execute, so no refresh
        /// starts while either command refuses. Without a refresher view nothing is refreshed at
        /// all.
        /// </summary>
        public async Task RefreshAsync()
        {
            if (!VmSwimmer.RefreshAsyncCommand.CanExecute(null) || !VmMeetEvents.RefreshAsyncCommand.CanExecute(null))
            {
                return;
            }

            Logger.ModuleCalled("RefreshAsync");

            var _refresher = View.FindViewById<SwipeRefreshLayout>(Resource.Id.refresher);
            if (_refresher != null)
            {
                // The spinner state is posted to the main thread because RefreshAsync may run on a
                // pool thread when called through Refresh.
                MainThread.BeginInvokeOnMainThread(() => _refresher.Refreshing = true);
                // Meet events are refreshed before swimmers, one after the other; the spinner
                // turns off only after both have finished.
                await VmMeetEvents.RefreshAsyncCommand.ExecuteAsync().ConfigureAwait(true);
                await VmSwimmer.RefreshAsyncCommand.ExecuteAsync().ConfigureAwait(true);
                MainThread.BeginInvokeOnMainThread(() => _refresher.Refreshing = false);
            }

        }

        #endregion

        #endregion
    }
}
