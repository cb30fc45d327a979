/*
 * Keeps a meet's swimmer list for a live-timing view: it loads swimmers from a REST observable,
 * applies stored favorite, selected and favorite-club flags, and derives a filtered list, a
 * favorites list and a per-club summary. Swimmers is the single source: any replacement of it, any
 * search text change and any toggle command ends in SwimmersCollectionChanged, which rebuilds the
 * three derived collections and raises change notices for the computed properties. Toggle commands
 * flip a flag on one item and write the matching key list back to LTMSettings, so the next load
 * can restore it. Loading is started on appearance and whenever the meet information raises
 * ModelUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using LivetimingHub.Helpers;
using LivetimingHub.Models;
using LivetimingHub.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MvvmHelpers;
using MvvmHelpers.Commands;
using MvvmHelpers.Interfaces;
using Refit;
using SwimLaneLive.Client.Features.Favorites;
using Xamarin.Essentials;

namespace LivetimingHub.ViewModels
{
    /// <summary>
    /// Xamarin.Android's Preserve attribute with AllMembers keeps every member from being stripped
    /// by the linker, which matters because bindings reach these properties only by name at run
    /// time.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    public class SwimmersViewModel : BaseViewModel, ISwimmersViewModel
    {
        readonly ISwimmerAwardsRestService swimmerAwardsRestService = (ISwimmerAwardsRestService)ServicesConfiguration.ServiceProvider.GetService(serviceType: typeof(ISwimmerAwardsRestService));
        /// <summary>
        /// While true, the favorite shortcut in both filters is off, so in a search only swimmers
        /// matching every term are kept.
        /// </summary>
        readonly bool IgnoreMarkedSwimmers = true;
        /// <summary>
        /// Together with IgnoreMarkedSwimmers set to true, this makes the no-search filter keep
        /// nothing, so the fallback ordering of all swimmers is what gets shown.
        /// </summary>
        readonly bool IgnoreMarkedSwimClubs = true;
        private ISwimmersRestService _swimmerRestService;
        ILogger<SwimmersViewModel> Logger { get; }
        /// <summary>
        /// Resolved from the static service provider on every access, not cached.
        /// </summary>
        static IMeetInformationViewModel MeetInformationViewModel => (IMeetInformationViewModel)ServicesConfiguration.ServiceProvider.GetService(serviceType: typeof(IMeetInformationViewModel));

        /// <summary>
        /// Raised only for errors that the load error handler does not recognise by type name.
        /// </summary>
        public event Action<Exception> NetworkException;
        /// <summary>
        /// Raised at the start of each LoadData call, before busy is set.
        /// </summary>
        public event Action ViewModelLoadData;
        public event Action ViewModelDataLoaded;

        /// <summary>
        /// Starts empty rather than null, so the first refilter runs the no-search branch.
        /// </summary>
        string searchText = string.Empty;
        public string SearchText
        {
            get => searchText;
            set
            {
                // UiSetProperty returns true only when the value changed, so setting the same text
                // again triggers no refilter.
                if (UiSetProperty(ref searchText, value))
                    SwimmersCollectionChanged(nameof(SearchText));
            }
        }

        // Holds all swimmers.
        public UiObservableRangeCollection<SwimmerItem> Swimmers { get; } = new UiObservableRangeCollection<SwimmerItem>();

        // Holds filtered swimmers.
        public UiObservableRangeCollection<SwimmerItem> FilteredSwimmers { get; } = new UiObservableRangeCollection<SwimmerItem>();

        // Holds filtered favorite swimmers.
        public UiObservableRangeCollection<SwimmerItem> FavoriteSwimmers { get; } = new UiObservableRangeCollection<SwimmerItem>();

        // Holds swim clubs sorted by favorites.
        public UiObservableRangeCollection<SwimClubItem> SwimClubs { get; } = new UiObservableRangeCollection<SwimClubItem>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SwimmersViewModel"/> class.
        /// </summary>
        public SwimmersViewModel(ISwimmersRestService swimmerRestService, ILogger<SwimmersViewModel> logger)
        {
            Logger = logger;
            Logger.ClassInitialized(nameof(SwimmersViewModel));

            _swimmerRestService = swimmerRestService ?? throw new ArgumentNullException(nameof(swimmerRestService));

            // Every replace or clear of Swimmers drives a refilter, which is how a finished load
            // reaches FilteredSwimmers, FavoriteSwimmers and SwimClubs.
            Swimmers.CollectionChanged += (x, _) => SwimmersCollectionChanged();

            ToggleCheckedSwimmerAsyncCommand = new AsyncCommand<SwimmerItem>(ExecuteToggleCheckedSwimmerAsyncCommand, allowsMultipleExecutions:false);
            ToggleCheckedSwimmerListAsyncCommand = new AsyncCommand<bool>(ExecuteToggleCheckedSwimmerListAsyncCommand, allowsMultipleExecutions:false);
            ToggleFavoriteSwimClubAsyncCommand = new AsyncCommand<SwimmerItem>(ExecuteToggleFavoriteSwimClubAsyncCommand, allowsMultipleExecutions:false);
            ToggleFavoriteSwimmerAsyncCommand = new AsyncCommand<SwimmerItem>(ExecuteToggleFavoriteSwimmerAsyncCommand, allowsMultipleExecutions:false);

            // The subscription is made once per instance, here in the constructor.
            MeetInformationViewModel.ModelUpdated += this.MeetInformationViewModel_ModelUpdated;
        }

        /// <summary>
        /// Rebuilds FilteredSwimmers, FavoriteSwimmers and SwimClubs from Swimmers and SearchText.
        /// The callerMemberName is used only for the trace line.
        /// </summary>
        void SwimmersCollectionChanged([CallerMemberName] string callerMemberName="")
        {
            Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(SwimmersCollectionChanged)} called from {callerMemberName}");

            if (SearchText != null)
            {
                if (Swimmers != null)
                {
                    // Terms are split on single spaces and compared in upper case, so a search of
                    // "anna mue" needs both ANNA and MUE inside a swimmer's upper-cased Search
                    // text. Double spaces produce empty terms, which every Search string contains.
                    var searchArray = SearchText.ToUpperInvariant().Split(' ');

                    // A search that starts with a space yields an empty first term and is handled
                    // like no search at all.
                    if (searchArray.Length > 0 && !String.IsNullOrEmpty(searchArray[0]))
                    {
                        // Ordering puts favorites, then selected, then favorite-club swimmers
                        // first, then swimmers from clubs in the current FavoriteSwimmers list,
                        // then sorts by name. FavoriteSwimmers here still holds its contents from
                        // before this pass replaces it.
                        var filteredSwimmers = Swimmers
                            .Where(w => (!IgnoreMarkedSwimmers && w.Favorite) || searchArray.All(w.Search.ToUpperInvariant().Contains))
                            .OrderByDescending(x => x.Favorite)
                            .ThenByDescending(x => x.Selected)
                            .ThenByDescending(x => x.FavoriteSwimClub)
                            .ThenBy(x => FavoriteSwimmers.Any(z => x.SwimClubName == z.SwimClubName) ? 0 : 1)
                            .ThenBy(x => x.LastName)
                            .ThenBy(x => x.FirstName)
                            .ToList();

                        FilteredSwimmers.ReplaceRange(filteredSwimmers);
                        FavoriteSwimmers.ReplaceRange(filteredSwimmers.Where(x => x.Favorite));
                    }
                    else
                    {
                        // With no search, the favorites list is seeded from Swimmers only when it
                        // is empty, so the club ordering below has something to compare against.
                        if (!FavoriteSwimmers.Any())
                            FavoriteSwimmers.ReplaceRange(Swimmers.Where(x => x.Favorite));

                        var filteredSwimmers = Swimmers
                            .Where(x => (!IgnoreMarkedSwimmers && x.Favorite)
                                        || (!IgnoreMarkedSwimClubs && x.FavoriteSwimClub)
                                        || (!(IgnoreMarkedSwimmers && IgnoreMarkedSwimClubs) && x.Selected))
                            .OrderByDescending(x => x.Favorite)
                            .ThenByDescending(x => x.Selected)
                            .ThenBy(x => FavoriteSwimmers.Any(z => x.SwimClubName == z.SwimClubName) ? 0 : 1)
                            .ThenBy(x => x.LastName)
                            .ThenBy(x => x.FirstName)
                            .ToList();

                        // An empty result falls through to listing every swimmer, so a cleared
                        // search never leaves the list blank while Swimmers has items.
                        if (filteredSwimmers.Any())
                        {
                            FilteredSwimmers.ReplaceRange(filteredSwimmers);
                            FavoriteSwimmers.ReplaceRange(filteredSwimmers.Where(x => x.Favorite));
                        }
                        else
                        {
                            // This fallback ranks FavoriteSwimClub ahead of Selected, which is the
                            // reverse of the order in the filtered query above.
                            filteredSwimmers = Swimmers
                                .OrderByDescending(x => x.Favorite)
                                .ThenByDescending(x => x.FavoriteSwimClub)
                                .ThenByDescending(x => x.Selected)
                                .ThenBy(x => FavoriteSwimmers.Any(z => x.SwimClubName == z.SwimClubName) ? 0 : 1)
                                .ThenBy(x => x.LastName)
                                .ThenBy(x => x.FirstName)
                                .ToList();

                            if (filteredSwimmers.Any())
                            {
                                FilteredSwimmers.ReplaceRange(filteredSwimmers);
                                FavoriteSwimmers.ReplaceRange(filteredSwimmers.Where(x => x.Favorite));
                            }
                        }
                    }

                    // Only swimmers with at least one event and a BirthYear above zero are
                    // counted. Grouping is by the name and number pair, so one name with two club
                    // numbers gives two entries. Swims uses integer division, so 25 events give 2.
                    // Clubs that have a favorite swimmer are listed first, then clubs are sorted
                    // by name.
                    SwimClubs.ReplaceRange(Swimmers
                        .Where(x => x.Events.Length > 0 && x.BirthYear>0)
                        .GroupBy(x => new { x.SwimClubName, x.MeetSwimClubNumber})
                        .Select(x => new SwimClubItem()
                        {
                            Id = x.Key.MeetSwimClubNumber,
                            Name = x.Key.SwimClubName,
                            Male = x.Count(y => y.Gender==Gender.M && y.BirthYear>0),
                            Female = x.Count(y => y.Gender==Gender.F && y.BirthYear>0),
                            Teams = x.Count(y => y.BirthYear==0),
                            Swims = x.Sum(y => y.Events.Length / 10)
                        })
                        .OrderBy(x => FavoriteSwimmers.Any(z => x.Name == z.SwimClubName) ? 0 : 1)
                        .ThenBy(o => o.Name)
                        .ThenBy(y => y.Name)
                        .ToList());
                }

                // An empty Swimmers list leaves all three derived collections empty, whichever
                // branch ran above.
                if (Swimmers?.Count == 0)
                {
                    FilteredSwimmers.Clear();
                    FavoriteSwimmers.Clear();
                    SwimClubs.Clear();
                }

                // These properties are computed on each read and have no backing setter, so
                // bindings learn of changes only through these explicit notices.
                UiRaisePropertyChanged(nameof(SelectedSwimmers));
                UiRaisePropertyChanged(nameof(CheckBoxAllItemsStatus));
                UiRaisePropertyChanged(nameof(CheckBoxAllItemsEnabled));
            }
        }

        /// <summary>
        /// True when any swimmer in the full Swimmers list, not only the filtered list, is
        /// selected. Any exception thrown while enumerating is swallowed and reads as false.
        /// </summary>
        public bool CheckBoxAllItemsStatus
        {
            get
            {
                if (Swimmers!=null)
                    try
                    {
                    return Swimmers.Any(x => x.Selected);
                    }
                    catch (Exception) { }
                return false;
            }
        }

        /// <summary>
        /// The &amp;&amp; binds tighter than ||, so this is true either when there are 1 to 43
        /// filtered swimmers or when something is selected. For example, 50 filtered with none
        /// selected gives false, and 50 with one selected gives true.
        /// </summary>
        public bool CheckBoxAllItemsEnabled
        {
            get =>
                FilteredSwimmers.Any() && FilteredSwimmers.Count<44 || CheckBoxAllItemsStatus;
        }

        /// <summary>
        /// Rebuilt on every read. Sections are keyed by the first character of LastName,
        /// case-sensitive, in the order they first appear in Swimmers, and empty last names are
        /// left out.
        /// </summary>
        public List<SectionedSwimmerItem> SectionedSwimmers
        {
            get =>
                Swimmers
                    .Where(x => x.LastName.Length > 0)
                    .GroupBy(x => x.LastName.Substring(0, 1))
                    .Select(x => new SectionedSwimmerItem()
                    {
                        Section = x.Key,
                        Swimmers = x.ToList()
                    })
                    .ToList();
        }

        /// <summary>
        /// Returns a fresh list on every read, taken from the filtered view only.
        /// </summary>
        public List<SwimmerItem> SelectedSwimmers
        {
            get =>
                FilteredSwimmers
                    .Where(x => x.Selected).ToList();
        }

        public override void ViewModelDidAppear()
        {
            base.ViewModelDidAppear();

            // Each appearance reloads on a pool thread using cached data (clearCache false), so
            // the UI thread is not held while the request is made.
            Task.Run(() => { LoadData(false); });
        }

        public override void ViewModelDidDisappear()
        {
            base.ViewModelDidDisappear();
        }

        private void MeetInformationViewModel_ModelUpdated()
        {
            Logger.ModuleCalled(nameof(MeetInformationViewModel_ModelUpdated));

            // The setter refilters only if the text actually changed, so the explicit call after
            // it covers the case where the text was already empty.
            SearchText = string.Empty;
            SwimmersCollectionChanged(nameof(MeetInformationViewModel_ModelUpdated));

            Task.Run(() => { LoadData(false); });
        }

        /// <summary>
        /// Copies stored favorites, selections and favorite clubs onto the incoming items before
        /// they replace Swimmers, so the refilter fired by ReplaceRange already sees the flags. A
        /// null or empty sequence clears Swimmers.
        /// </summary>
        private void UpdateSwimmerCollection(IEnumerable<SwimmerItem> swimmers, CancellationToken cancellationToken, [CallerMemberName] string callerMemberName = "")
        {
            if (!cancellationToken.IsCancellationRequested)
            {
                using (Logger.BeginScope(nameof(UpdateSwimmerCollection)))
                {
                    // Calling ToList here enumerates the incoming sequence once just to log its
                    // count.
                    Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(UpdateSwimmerCollection)} called from {callerMemberName} count of swimmers: {swimmers?.ToList().Count}");

                    if (swimmers!=null && swimmers.Any())
                    {
                        // Stored keys are matched to Search case-insensitively. When no swimmer
                        // matches, the flag is set on a new SwimmerItem that is then dropped, so
                        // an unmatched key is skipped without a null check.
                        foreach (var favoriteSwimmer in LTMSettings.FavoriteSwimmers?.ToList() ?? new List<String>())
                        {
                            (swimmers.FirstOrDefault(x => x.Search.ToUpperInvariant() == favoriteSwimmer.ToUpperInvariant()) ?? new SwimmerItem()).Favorite = true;

                            if (cancellationToken.IsCancellationRequested)
                            {
                                Logger.LogError($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(LTMSettings.FavoriteSwimmers)} canceled");
                                cancellationToken.ThrowIfCancellationRequested();
                                break;
                            }
                        }

                        foreach (var selectedSwimmer in LTMSettings.SelectedSwimmers?.ToList() ?? new List<String>())
                        { 
                            (swimmers.FirstOrDefault(x => x.Search.ToUpperInvariant() == selectedSwimmer.ToUpperInvariant()) ?? new SwimmerItem()).Selected = true;

                            if (cancellationToken.IsCancellationRequested)
                            {
                                Logger.LogError($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(LTMSettings.SelectedSwimmers)} canceled");
                                cancellationToken.ThrowIfCancellationRequested();
                                break;
                            }
                        }

                        // Merges keys of swimmers selected in FilteredSwimmers, which still holds
                        // the previous load at this point, with the stored list. Union removes
                        // duplicates.
                        var oldSelectedSwimmers = LTMSettings.SelectedSwimmers ?? new List<string>();
                        LTMSettings.SelectedSwimmers = FilteredSwimmers
                            .Where(x => x.Selected)
                            .Select(x => x.Search)
                            .ToList()
                            .Union(oldSelectedSwimmers)
                            .ToList();

                        foreach (var favoriteSwimClub in LTMSettings.FavoriteSwimClubs?.ToList() ?? new List<string>())
                        {
                            // Club names are compared case-insensitively, and every swimmer of a
                            // stored club is marked.
                            foreach (var s in swimmers.Where(x => x.SwimClubName.ToUpperInvariant() == favoriteSwimClub.ToUpperInvariant()).ToList())
                            {
                                s.FavoriteSwimClub = true;

                                if (cancellationToken.IsCancellationRequested)
                                {
                                    cancellationToken.ThrowIfCancellationRequested();
                                    break;
                                }
                            }
                        }

                        // Swimmers is replaced only if nothing cancelled the token, so a cancelled
                        // pass leaves the previous list and derived views in place.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            Logger.LogError($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(Swimmers)} canceled, not replaced");
                            cancellationToken.ThrowIfCancellationRequested();
                        }
                        else
                            Swimmers.ReplaceRange(swimmers);
                    }
                    else
                    {
                        Swimmers.Clear();
                    }
                }
            }
            else
            {
                Logger.LogError($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(UpdateSwimmerCollection)} canceled");
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// The refresh command differs from the appearance load only by asking the service to clear
        /// its cache.
        /// </summary>
        internal override async Task ExecuteRefreshAsyncCommand()
        {
            Logger.ModuleCalled(nameof(ExecuteRefreshAsyncCommand));
            await Task.Run(() => { LoadData(clearCache:true); }).ConfigureAwait(false);
        }

        /// <summary>
        /// Busy is set here and cleared in every completion path below: after data arrives, after
        /// any error, or straight away when no meet id is set.
        /// </summary>
        internal void LoadData(bool clearCache = false)
        {
            Logger.ModuleCalled(nameof(LoadData));

            // CancellationToken.None can never be cancelled, so the cancellation checks on this
            // path always let the update through.
            var cancellationToken = CancellationToken.None;

            ViewModelLoadData?.Invoke();
            UiViewModelIsBussy = true;

            // Without a meet id no request is made, and listeners get the loaded signal at once.
            if (!String.IsNullOrEmpty(MeetInformationViewModel.Id))
                // Swimmer
                _swimmerRestService.GetSwimmersObservable(MeetInformationViewModel.Id, cancellationToken, clearCache)
                .Subscribe(returnedSwimmers =>
                {
                    // Runs once for each batch the observable emits, and each batch fully replaces
                    // Swimmers.
                    if (!cancellationToken.IsCancellationRequested)
                        UpdateSwimmerCollection(returnedSwimmers, cancellationToken);
                    else
                        Logger.LogError($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(returnedSwimmers)} canceled, not processed");

                    UiViewModelIsBussy = false;
                    ViewModelDataLoaded?.Invoke();
                }, ex =>
                {
                    // The switch matches on the exception's simple type name, so a derived type
                    // that is not listed goes to the default branch.
                    switch (ex.GetType().Name)
                    {
                        case nameof(ApiException):
                            if (((ApiException)ex).StatusCode == HttpStatusCode.NotFound)
                            {
                                // A 404 is treated as a meet with no swimmers: the empty set
                                // clears Swimmers, which in turn clears the derived views.
                                UpdateSwimmerCollection(new HashSet<SwimmerItem>(), cancellationToken);

                                Logger.LogInformation(ex.Message, ex);
                            }
                            else
                                Logger.InformationException(ex);

                            // In the error path only the ApiException case raises
                            // ViewModelDataLoaded. Network, timeout, JSON and cancellation errors
                            // are logged and clear busy without it.
                            ViewModelDataLoaded?.Invoke();

                            break;
                        case nameof(Polly.Timeout.TimeoutRejectedException):
                        case nameof(HttpRequestException):
                        case nameof(System.IO.IOException):
                        case nameof(System.Net.Sockets.SocketException):
                        case nameof(WebException):
                        case nameof(System.Text.Json.JsonException):
                            Logger.LogWarning(ex.Message, ex);
                            break;
                        case nameof(TaskCanceledException):
                        case nameof(OperationCanceledException):
                            Logger.LogInformation(ex.Message, ex);
                            break;
                        default:
                            // Only unclassified errors reach subscribers of NetworkException.
                            Logger.CriticalException(ex, nameof(ISwimmersRestService.GetSwimmersObservable));
                            NetworkException?.Invoke(ex);
                            break;
                    }

                    UiViewModelIsBussy = false;
                });
            else
            {
                ViewModelDataLoaded?.Invoke();
                UiViewModelIsBussy = false;
            }
        }

        #region ToggleFavoriteSwimmerCommand
        public IAsyncCommand<SwimmerItem> ToggleFavoriteSwimmerAsyncCommand { get; }
        /// <summary>
        /// Flips Favorite on the given item, updates the stored favorite keys and tells the
        /// FavoriteSwimmers feature service, then refilters. A null item skips the toggle but still
        /// refilters.
        /// </summary>
        internal async Task ExecuteToggleFavoriteSwimmerAsyncCommand(SwimmerItem swimmerCollectionItem)
        {
            try
            {
                UiViewModelIsBussy = true;

                // The toggle runs on the main thread, and this call returns when it has run.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(ToggleFavoriteSwimmerAsyncCommand)} {swimmerCollectionItem?.Id}");

                    if (swimmerCollectionItem != null)
                    {
                        swimmerCollectionItem.Favorite = !swimmerCollectionItem.Favorite;

                        if (swimmerCollectionItem.Favorite)
                        {
                            // The union keeps stored keys of favorites that the current search has
                            // filtered out, so adding one favorite does not drop others.
                            var oldFavoriteSwimmers = LTMSettings.FavoriteSwimmers ?? new List<string>();
                            LTMSettings.FavoriteSwimmers = FilteredSwimmers
                                .Where(x => x.Favorite)
                                .Select(x => x.Search)
                                .ToList()
                                .Union(oldFavoriteSwimmers)
                                .ToList();

                            // The FavoriteSwimmers service is resolved from the static provider on
                            // each toggle.
                            await ((FavoriteSwimmers)ServicesConfiguration.ServiceProvider.GetService(serviceType: typeof(FavoriteSwimmers))).TryAddSwimmerAsync(swimmerCollectionItem.Search).ConfigureAwait(false);
                        }
                        else
                        {
                            var oldFavoriteSwimmers = LTMSettings.FavoriteSwimmers ?? new List<string>();
                            // List.Remove drops only the first entry whose string matches exactly,
                            // with case included.
                            oldFavoriteSwimmers.Remove(swimmerCollectionItem.Search);
                            LTMSettings.FavoriteSwimmers = oldFavoriteSwimmers;

                            await ((FavoriteSwimmers)ServicesConfiguration.ServiceProvider.GetService(serviceType: typeof(FavoriteSwimmers))).TryRemoveSwimmerAsync(swimmerCollectionItem.Search).ConfigureAwait(false);
                        }
                    }
                    SwimmersCollectionChanged(nameof(ExecuteToggleFavoriteSwimmerAsyncCommand));
                });
            }
            finally
            {
                // Busy is cleared in the finally block even if the toggle or the service call
                // throws.
                UiViewModelIsBussy = false;
            }
        }

        #endregion //ToggleFavoriteSwimmerCommand

        #region ToggleFavoriteSwimClubCommand
        public IAsyncCommand<SwimmerItem> ToggleFavoriteSwimClubAsyncCommand { get; }
        /// <summary>
        /// Flips FavoriteSwimClub on the given item and copies the new value to every filtered
        /// swimmer with the same club name (an exact match), then persists club names and
        /// refilters, all on a pool thread.
        /// </summary>
        internal async Task ExecuteToggleFavoriteSwimClubAsyncCommand(SwimmerItem swimmerCollectionItem)
        {
            try
            {
                UiViewModelIsBussy = true;

                await Task.Run(() =>
                {
                    Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(ToggleFavoriteSwimClubAsyncCommand)} {swimmerCollectionItem?.Id}");

                    if (swimmerCollectionItem != null)
                    {
                        swimmerCollectionItem.FavoriteSwimClub = !swimmerCollectionItem.FavoriteSwimClub;

                        foreach (var s in FilteredSwimmers.Where(w => w.SwimClubName == swimmerCollectionItem.SwimClubName).ToList())
                            s.FavoriteSwimClub = swimmerCollectionItem.FavoriteSwimClub;

                        // Adding goes through FilteredSwimmers, so the stored list also picks up
                        // any other favorite clubs that are visible, merged with the old list.
                        if (swimmerCollectionItem.FavoriteSwimClub)
                        {
                            var oldFavoriteSwimClub = LTMSettings.FavoriteSwimClubs ?? new List<string>();
                            LTMSettings.FavoriteSwimClubs = FilteredSwimmers
                                .Where(x => x.FavoriteSwimClub)
                                .Select(x => x.SwimClubName)
                                .ToList()
                                .Union(oldFavoriteSwimClub)
                                .ToList();
                        }
                        else
                        {
                            // Removing drops only the toggled club's name and leaves all other
                            // stored clubs.
                            var oldFavoriteSwimClub = LTMSettings.FavoriteSwimClubs ?? new List<string>();
                            oldFavoriteSwimClub.Remove(swimmerCollectionItem.SwimClubName);
                            LTMSettings.FavoriteSwimClubs = oldFavoriteSwimClub;
                        }
                    }
                    SwimmersCollectionChanged(nameof(ExecuteToggleFavoriteSwimClubAsyncCommand));
                }).ConfigureAwait(false);
            }
            finally
            {
                UiViewModelIsBussy = false;
            }
        }
        #endregion //ToggleFavoriteSwimClubCommand

        #region ToggleCheckedSwimmerListAsyncCommand
        public IAsyncCommand<bool> ToggleCheckedSwimmerListAsyncCommand { get; }
        /// <summary>
        /// Sets all filtered swimmers to one state. The checkBoxChecked argument is only logged;
        /// the target comes from CheckBoxAllItemsStatus.
        /// </summary>
        internal async Task ExecuteToggleCheckedSwimmerListAsyncCommand(bool checkBoxChecked)
        {
            try
            {
                UiViewModelIsBussy = true;

                await Task.Run(() =>
                {
                    Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(ToggleCheckedSwimmerListAsyncCommand)} CheckBoxChecked: {checkBoxChecked}");

                    // If any swimmer is selected the target is false, so every selected filtered
                    // swimmer is toggled off; if none is selected the target is true, so every
                    // filtered swimmer is toggled on. For example, 3 filtered with 1 selected
                    // leads to 1 toggle, leaving none selected.
                    var checkBoxAllItemsStartValue = !CheckBoxAllItemsStatus;
                    // ToList takes a snapshot first, because each ToggleCheckedSwimmer call
                    // refilters and replaces FilteredSwimmers. Toggling N swimmers therefore runs
                    // N refilters and N settings writes.
                    foreach (var i in FilteredSwimmers.Where(s => s.Selected != checkBoxAllItemsStartValue).ToList())
                        ToggleCheckedSwimmer(i);
                }).ConfigureAwait(false);
            }
            finally
            {
                UiViewModelIsBussy = false;
            }
        }
        #endregion // ToggleCheckedSwimmerListAsyncCommand

        #region ToggleCheckedSwimmerListCommand
        Command<bool> _toggleCheckedSwimmerListCommand;

        /// <summary>
        /// Created lazily on first read, this is a synchronous twin of the async list command: same
        /// logic, but it runs on the caller's thread and does not touch the busy flag.
        /// </summary>
        public Command<bool> ToggleCheckedSwimmerListCommand
        {
            get => _toggleCheckedSwimmerListCommand ?? (_toggleCheckedSwimmerListCommand = new Command<bool>(checkBoxChecked =>
            {
                Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(ToggleCheckedSwimmerListCommand)} CheckBoxChecked: {checkBoxChecked}");

                var checkBoxAllItemsStartValue = !CheckBoxAllItemsStatus;
                foreach (var i in FilteredSwimmers.Where(s => s.Selected != checkBoxAllItemsStartValue).ToList())
                    ToggleCheckedSwimmer(i);
            }));
        }

        /// <summary>
        /// Shared toggle used by both list commands. It flips Selected, merges or removes the
        /// swimmer's Search key in the stored selection, and refilters even when the item is null.
        /// </summary>
        private void ToggleCheckedSwimmer(SwimmerItem swimmerCollectionItem)
        {
            Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(ToggleCheckedSwimmer)} {swimmerCollectionItem?.Id}");

            if (swimmerCollectionItem != null)
            {
                swimmerCollectionItem.Selected = !swimmerCollectionItem.Selected;

                if (swimmerCollectionItem.Selected)
                {
                    var oldSelectedSwimmers = LTMSettings.SelectedSwimmers ?? new List<string>();
                    LTMSettings.SelectedSwimmers = FilteredSwimmers
                        .Where(x => x.Selected)
                        .Select(x => x.Search)
                        .ToList()
                        .Union(oldSelectedSwimmers)
                        .ToList();
                }
                else
                {
                    var oldSelectedSwimmers = LTMSettings.SelectedSwimmers ?? new List<string>();
                    oldSelectedSwimmers.Remove(swimmerCollectionItem.Search);
                    LTMSettings.SelectedSwimmers = oldSelectedSwimmers;
                }
            }
            SwimmersCollectionChanged(nameof(ToggleCheckedSwimmer));
        }
        #endregion // ToggleCheckedSwimmerListCommand

        #region ToggleCheckedSwimmerCommand
        public IAsyncCommand<SwimmerItem> ToggleCheckedSwimmerAsyncCommand { get; }
        /// <summary>
        /// Single-item version of the selection toggle, run on a pool thread with busy set. Its
        /// persistence steps repeat the ones in ToggleCheckedSwimmer.
        /// </summary>
        internal async Task ExecuteToggleCheckedSwimmerAsyncCommand(SwimmerItem swimmerCollectionItem)
        {
            try
            {
                UiViewModelIsBussy = true;

                await Task.Run(() =>
                {
                    Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(ToggleCheckedSwimmerAsyncCommand)} {swimmerCollectionItem?.Id}");

                    if (swimmerCollectionItem != null)
                    {
                        swimmerCollectionItem.Selected = !swimmerCollectionItem.Selected;

                        if (swimmerCollectionItem.Selected)
                        {
                            // The merge keeps stored selections that are not currently visible in
                            // FilteredSwimmers.
                            var oldSelectedSwimmers = LTMSettings.SelectedSwimmers ?? new List<string>();
                            LTMSettings.SelectedSwimmers = FilteredSwimmers
                                .Where(x => x.Selected)
                                .Select(x => x.Search)
                                .ToList()
                                .Union(oldSelectedSwimmers)
                                .ToList();
                        }
                        else
                        {
                            var oldSelectedSwimmers = LTMSettings.SelectedSwimmers ?? new List<string>();
                            oldSelectedSwimmers.Remove(swimmerCollectionItem.Search);
                            LTMSettings.SelectedSwimmers = oldSelectedSwimmers;
                        }
                    }
                    SwimmersCollectionChanged(nameof(ExecuteToggleCheckedSwimmerAsyncCommand));
                }).ConfigureAwait(false);
            }
            finally
            {
                UiViewModelIsBussy = false;
            }
        }
        #endregion // ToggleCheckedSwimmerCommand
    }
}
