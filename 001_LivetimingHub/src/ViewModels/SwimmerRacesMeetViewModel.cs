/*
 * Loads the races of the selected swimmers and clubs for the current meet and turns them into
 * grouped lists for display, together with counters that summarise the shown results. LoadData
 * picks one of two REST endpoints and subscribes to it. UpdateRace then stores the returned
 * RaceItems in _race, stamps them with day, session and sort rank from EventSortingList, and
 * rebuilds the display under the current SortOrder. Each sort method fills two outputs:
 * Presenting, which is nested by event and then by group, and PresentingFlatCollection, the same
 * rows flattened with a header row in front. Throttled Rx subscriptions on Presenting recompute
 * every counter and visibility flag after it changes. A meet change from the shared meet view
 * model clears all of this state.
 */
using Microsoft.Extensions.Logging;
using MvvmHelpers;
using MvvmHelpers.Commands;
using MvvmHelpers.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using LivetimingHub.DTOModels;
using LivetimingHub.Helpers;
using LivetimingHub.Models;
using LivetimingHub.Services;
using System.Net;
using Xamarin.Essentials;

namespace LivetimingHub.ViewModels
{
    /// <summary>
    /// Tells the Xamarin Android linker to keep every member of this class, because bindings reach
    /// properties and commands through reflection and would otherwise find them stripped.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    public class SwimmerRacesMeetViewModel : BaseViewModel, ISwimmerRacesViewModel
    {
        /// <summary>
        /// Scope name passed to Logger.BeginScope so that log lines from this view model can be
        /// grouped.
        /// </summary>
        private static readonly string TAG = typeof(SwimmerRacesMeetViewModel).Name;

        private readonly IRacesRestService _raceRestService;

        /// <summary>
        /// Layout used the last time the races were grouped. UpdateRace reads it to redraw new data
        /// in the same layout, and any value it does not recognise falls back to Auto.
        /// </summary>
        private SortType _sortOrder;        

        private long _currentEventNumber;

        private ILogger<SwimmerRacesMeetViewModel> Logger { get; }

        /// <summary>
        /// Set by each SortBy method before it builds its list, so observers see the new mode even
        /// if the build is later cancelled.
        /// </summary>
        public SortType SortOrder
        {
            get => _sortOrder;
            set
            {
                if (UiSetProperty(ref _sortOrder, value))
                {
                    Logger.LogInformation($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(SortOrder)} = {_sortOrder} -> {value}");
                }
            }
        }                

        /// <summary>
        /// Empties both display collections and the raw race list. The work is posted to the main
        /// thread because the collections are bound to the UI, so callers return before the lists
        /// are actually empty.
        /// </summary>
        private void Clear([System.Runtime.CompilerServices.CallerMemberName]string callerMemberName = "")
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                using (Logger.BeginScope(TAG))
                {
                    Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(Clear)} called from {callerMemberName}");

                    Presenting.Clear();
                    PresentingFlatCollection.Clear();
                    _race.Clear();
                }
            });
        }

        /// <summary>
        /// A change of value clears everything shown. The races must be loaded again for the new
        /// event; an unchanged value leaves the lists alone because SetProperty returns false.
        /// </summary>
        public long CurrentEventNumber
        {
            get => _currentEventNumber;
            set
            {
                if (SetProperty(ref _currentEventNumber, value))
                {
                    using (Logger.BeginScope(TAG))
                    {
                        Logger.LogInformation($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(CurrentEventNumber)} = {_currentEventNumber} -> {value}");

                        Clear(nameof(CurrentEventNumber));
                    }
                }
            }
        }

        /// <summary>
        /// Resolved from the global service provider when the instance is built. The property
        /// initialiser runs before the constructor body, which depends on it when it attaches the
        /// ModelUpdated handler.
        /// </summary>
        private IMeetInformationViewModel MeetInformationViewModel { get; } = (IMeetInformationViewModel)ServicesConfiguration.ServiceProvider.GetService(typeof(IMeetInformationViewModel));

        /// <summary>
        /// Backing fields for the summary counters. Only the throttled subscriptions in the
        /// constructor write them, each time by counting across all lane items in Presenting.
        /// </summary>
        private int _presentingStatsUp;

        private int _presentingStatsFlat;

        private int _presentingStatsDown;

        private int _presentingRankedUp;

        private int _presentingRankedFlat;

        private int _presentingRankedDown;

        private int _presentingAwardsGold;

        private int _presentingAwardsSilver;

        private int _presentingAwardsBronze;

        private int _presentingAwardsTop;

        /// <summary>
        /// Each counter property has a matching UiPresentingVisible flag. The subscription that
        /// sets the count also sets the flag to count greater than 0.
        /// </summary>
        public int UiPresentingStatsUp
        {
            get => _presentingStatsUp;
            set
            {
                UiSetProperty(ref _presentingStatsUp, value);
            }
        }

        public int UiPresentingStatsFlat
        {
            get => _presentingStatsFlat;
            set
            {
                UiSetProperty(ref _presentingStatsFlat, value);
            }
        }

        public int UiPresentingStatsDown
        {
            get => _presentingStatsDown;
            set
            {
                UiSetProperty(ref _presentingStatsDown, value);
            }
        }

        public int UiPresentingRankedUp
        {
            get => _presentingRankedUp;
            set
            {
                UiSetProperty(ref _presentingRankedUp, value);
            }
        }

        public int UiPresentingRankedFlat
        {
            get => _presentingRankedFlat;
            set
            {
                UiSetProperty(ref _presentingRankedFlat, value);
            }
        }

        public int UiPresentingRankedDown
        {
            get => _presentingRankedDown;
            set
            {
                UiSetProperty(ref _presentingRankedDown, value);
            }
        }
        
        public int UiPresentingAwardsGold
        {
            get => _presentingAwardsGold;
            set
            {
                UiSetProperty(ref _presentingAwardsGold, value);
            }
        }

        public int UiPresentingAwardsSilver
        {
            get => _presentingAwardsSilver;
            set
            {
                UiSetProperty(ref _presentingAwardsSilver, value);
            }
        }

        public int UiPresentingAwardsBronze
        {
            get => _presentingAwardsBronze;
            set
            {
                UiSetProperty(ref _presentingAwardsBronze, value);
            }
        }

        public int UiPresentingAwardsTop
        {
            get => _presentingAwardsTop;
            set
            {
                UiSetProperty(ref _presentingAwardsTop, value);
            }
        }

        private string _titleString = string.Empty;

        /// <summary>
        /// The visibility flag is only updated when the text really changes, so setting the same
        /// string twice raises nothing. An empty string hides the title.
        /// </summary>
        public string UiTitle
        {
            get => _titleString;
            set
            {
                if(UiSetProperty(ref _titleString, value))
                {
                    UiTitleVisible = !string.IsNullOrEmpty(value);
                }
            }
        }

        private string _subTitleString = string.Empty;

        /// <summary>
        /// Same rule as UiTitle: UiSubTitleVisible follows whether the new subtitle is empty.
        /// </summary>
        public string UiSubTitle
        {
            get => _subTitleString;
            set
            {
                if (UiSetProperty(ref _subTitleString, value))
                {
                    UiSubTitleVisible = !string.IsNullOrEmpty(value);
                }
            }
        }

        /// <summary>
        /// Backing fields for the visibility flags. Each one is true exactly when its counter is
        /// positive, or, for the title fields, when the text is non-empty.
        /// </summary>
        private bool _presentingVisibleStatsUp;

        private bool _presentingVisibleStatsFlat;

        private bool _presentingVisibleStatsDown;

        private bool _presentingVisibleRankedUp;

        private bool _presentingVisibleRankedFlat;

        private bool _presentingVisibleRankedDown;
        
        private bool _presentingVisibleAwardsGold;

        private bool _presentingVisibleAwardsSilver;

        private bool _presentingVisibleAwardsBronze;

        private bool _presentingVisibleAwardsTop;

        private bool _titleStringVisible;

        private bool _subTitleStringVisible;

        public bool UiPresentingVisibleStatsUp
        {
            get => _presentingVisibleStatsUp;
            set
            {
                UiSetProperty(ref _presentingVisibleStatsUp, value);
            }
        }

        public bool UiPresentingVisibleStatsFlat
        {
            get => _presentingVisibleStatsFlat;
            set
            {
                UiSetProperty(ref _presentingVisibleStatsFlat, value);
            }
        }

        public bool UiPresentingVisibleStatsDown
        {
            get => _presentingVisibleStatsDown;
            set
            {
                UiSetProperty(ref _presentingVisibleStatsDown, value);
            }
        }

        public bool UiPresentingVisibleRankedUp
        {
            get => _presentingVisibleRankedUp;
            set
            {
                UiSetProperty(ref _presentingVisibleRankedUp, value);
            }
        }

        public bool UiPresentingVisibleRankedFlat
        {
            get => _presentingVisibleRankedFlat;
            set
            {
                UiSetProperty(ref _presentingVisibleRankedFlat, value);
            }
        }

        public bool UiPresentingVisibleRankedDown
        {
            get => _presentingVisibleRankedDown;
            set
            {
                UiSetProperty(ref _presentingVisibleRankedDown, value);
            }
        }

        public bool UiPresentingVisibleAwardsGold
        {
            get => _presentingVisibleAwardsGold;
            set
            {
                UiSetProperty(ref _presentingVisibleAwardsGold, value);
            }
        }

        public bool UiPresentingVisibleAwardsSilver
        {
            get => _presentingVisibleAwardsSilver;
            set
            {
                UiSetProperty(ref _presentingVisibleAwardsSilver, value);
            }
        }

        public bool UiPresentingVisibleAwardsBronze
        {
            get => _presentingVisibleAwardsBronze;
            set
            {
                UiSetProperty(ref _presentingVisibleAwardsBronze, value);
            }
        }

        public bool UiPresentingVisibleAwardsTop
        {
            get => _presentingVisibleAwardsTop;
            set
            {
                UiSetProperty(ref _presentingVisibleAwardsTop, value);
            }
        }

        public bool UiTitleVisible
        {
            get => _titleStringVisible;
            set
            {
                UiSetProperty(ref _titleStringVisible, value);
            }
        }

        public bool UiSubTitleVisible
        {
            get => _subTitleStringVisible;
            set
            {
                UiSetProperty(ref _subTitleStringVisible, value);
            }
        }

        /// <summary>
        /// Raised only by LoadData's default error branch, for exceptions that are not recognised
        /// as network, cancellation or REST API errors.
        /// </summary>
        public event Action<Exception> NetworkException;

        /// <summary>
        /// Raised at the start of every LoadData call, before the check that returns early when
        /// nothing is selected.
        /// </summary>
        public event Action ViewModelLoadData;

        /// <summary>
        /// Raised after each emitted result, after an API error, and on the early return when
        /// nothing is selected. It is not raised for network, timeout, parse or cancellation
        /// failures, so a listener cannot rely on receiving it after every load.
        /// </summary>
        public event Action ViewModelDataLoaded;

        /// <summary>
        /// Wires up the commands, sets up nine throttled statistics subscriptions on Presenting,
        /// and listens for meet changes. The logger is used before the null check on the service,
        /// so it must not be null.
        /// </summary>
        public SwimmerRacesMeetViewModel(IRacesRestService raceRestService, ILogger<SwimmerRacesMeetViewModel> logger)
        {
            Logger = logger;
            Logger.ClassInitialized(nameof(SwimmerRacesMeetViewModel));

            _raceRestService = raceRestService
                               ?? throw new ArgumentNullException(nameof(raceRestService));

            // Each async sort command runs its sort on the thread pool and clears the busy flag in
            // a finally block.
            SortByAutoAsyncCommand = new AsyncCommand(ExecuteSortByAutoAsyncCommand);
            SortByClassAsyncCommand = new AsyncCommand(ExecuteSortByClassAsyncCommand);
            SortByHeatAsyncCommand = new AsyncCommand(ExecuteSortByHeatAsyncCommand);
            SortByRaceAsyncCommand = new AsyncCommand(ExecuteSortByRaceAsyncCommand);

            // Move notifications are filtered out, since reordering rows cannot change any count.
            // Throttle then waits until 100 ms pass with no change and forwards only the last
            // notification. A ReplaceRange that fires several events therefore triggers one
            // recount.
            ObservableCollectionChangedPresenting = Observable.FromEventPattern<System.Collections.Specialized.NotifyCollectionChangedEventHandler, System.Collections.Specialized.NotifyCollectionChangedEventArgs>(x => Presenting.CollectionChanged += x, x => Presenting.CollectionChanged -= x)
                .Where(x => x.EventArgs.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add||
                            x.EventArgs.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace ||
                            x.EventArgs.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset ||
                            x.EventArgs.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove).Throttle(TimeSpan.FromMilliseconds(100));

            // Throttle without a scheduler argument uses Rx's default scheduler, so every handler
            // below runs off the thread that changed Presenting. ToList takes a snapshot before
            // the nested SelectMany walks event groups and then lane items.
            ObservableCollectionChangedPresenting.Subscribe(x =>
            {
                Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(UiPresentingStatsUp)}");
                // Counts finished swims, meaning FinalTime above 0, whose right detail colour code
                // is 2.
                UiPresentingStatsUp = Presenting.ToList().SelectMany(a => a.GroupCollection).SelectMany(c => c.PresentingLaneItemCollection).Where(e => e.FinalTime > 0 && e.MiddleDetailRightTextColor == 2).Count();
                UiPresentingVisibleStatsUp = UiPresentingStatsUp > 0;
            });

            ObservableCollectionChangedPresenting.Subscribe(x =>
            {
                Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(UiPresentingStatsDown)}");
                // Counts finished swims with colour code 1.
                UiPresentingStatsDown = Presenting.ToList().SelectMany(a => a.GroupCollection).SelectMany(c => c.PresentingLaneItemCollection).Where(e => e.FinalTime > 0 && e.MiddleDetailRightTextColor == 1).Count();
                UiPresentingVisibleStatsDown = UiPresentingStatsDown > 0;
            });

            ObservableCollectionChangedPresenting.Subscribe(x =>
            {
                Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(UiPresentingStatsFlat)}");
                // Counts finished swims with a colour code below 1. Codes above 2 are counted by
                // none of these three subscriptions.
                UiPresentingStatsFlat = Presenting.ToList().SelectMany(a => a.GroupCollection).SelectMany(c => c.PresentingLaneItemCollection).Where(e => e.FinalTime > 0 && e.MiddleDetailRightTextColor < 1).Count();
                UiPresentingVisibleStatsFlat = UiPresentingStatsFlat > 0;
            });

            ObservableCollectionChangedPresenting.Subscribe(x =>
            {
                Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(UiPresentingAwardsGold)}");
                // Gold counts rows whose medal image is visible and whose left detail text is
                // exactly "1". Unlike silver and bronze, it does not check LeftMedalImageNumber.
                UiPresentingAwardsGold = Presenting.ToList().SelectMany(a => a.GroupCollection).SelectMany(c => c.PresentingLaneItemCollection).Where(e => e.LeftMedalImageIsVisible == true && e.LeftDetailText == "1").Count();
                UiPresentingVisibleAwardsGold = UiPresentingAwardsGold > 0;
            });            

            ObservableCollectionChangedPresenting.Subscribe(x =>
            {
                Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(UiPresentingAwardsSilver)}");
                // Silver also requires LeftMedalImageNumber above 0, so a visible medal on a "2"
                // row with number 0 is not counted.
                UiPresentingAwardsSilver = Presenting.ToList().SelectMany(a => a.GroupCollection).SelectMany(c => c.PresentingLaneItemCollection).Where(e => e.LeftMedalImageIsVisible == true && e.LeftDetailText == "2" && e.LeftMedalImageNumber > 0).Count();
                UiPresentingVisibleAwardsSilver = UiPresentingAwardsSilver > 0;
            });

            ObservableCollectionChangedPresenting.Subscribe(x =>
            {
                Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(UiPresentingAwardsBronze)}");
                // Bronze follows the same rule as silver, with the text "3".
                UiPresentingAwardsBronze = Presenting.ToList().SelectMany(a => a.GroupCollection).SelectMany(c => c.PresentingLaneItemCollection).Where(e => e.LeftMedalImageIsVisible == true && e.LeftDetailText == "3" && e.LeftMedalImageNumber > 0).Count();
                UiPresentingVisibleAwardsBronze = UiPresentingAwardsBronze > 0;
            });

            ObservableCollectionChangedPresenting.Subscribe(x =>
            {
                Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(UiPresentingAwardsTop)}");
                // The empty check runs before int.Parse through short-circuit evaluation, and the
                // medal check runs after it. Any non-empty LeftDetailText must therefore parse as
                // an invariant-culture integer. For example, "5" with a visible medal counts,
                // while "3" does not.
                UiPresentingAwardsTop = Presenting.ToList().SelectMany(a => a.GroupCollection).SelectMany(c => c.PresentingLaneItemCollection).Where(e => !string.IsNullOrEmpty(e.LeftDetailText) && int.Parse(e.LeftDetailText, CultureInfo.InvariantCulture) > 3 && e.LeftMedalImageIsVisible).Count();
                UiPresentingVisibleAwardsTop = UiPresentingAwardsTop > 0;
            });

            ObservableCollectionChangedPresenting.Subscribe(x =>
            {
                Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(UiPresentingRankedUp)}");
                // A lower rank number is better. A swimmer seeded 5th by qualifying time who
                // finishes 2nd has 5 > 2 and counts as moved up. Rows with no qualifying rank,
                // meaning 0, are excluded.
                UiPresentingRankedUp = Presenting.ToList().SelectMany(a => a.GroupCollection).SelectMany(c => c.PresentingLaneItemCollection).Where(e => e.FinalTime > 0 && e.RaceItemRaw.RankByQualifyingTime > 0 && e.RaceItemRaw.RankByQualifyingTime > e.RaceItemRaw.RankByFinalTime).Count();
                UiPresentingVisibleRankedUp = UiPresentingRankedUp > 0;
            });

            ObservableCollectionChangedPresenting.Subscribe(x =>
            {
                Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(UiPresentingRankedFlat)}");
                // Flat covers finished swims that either have no qualifying rank (0) or finish
                // exactly at their seeded rank, for example seeded 3rd and finished 3rd.
                UiPresentingRankedFlat = Presenting.ToList().SelectMany(a => a.GroupCollection).SelectMany(c => c.PresentingLaneItemCollection).Where(e => e.FinalTime > 0 && (e.RaceItemRaw.RankByQualifyingTime == 0 || e.RaceItemRaw.RankByQualifyingTime == e.RaceItemRaw.RankByFinalTime)).Count();
                UiPresentingVisibleRankedFlat = UiPresentingRankedFlat > 0;
            });

            ObservableCollectionChangedPresenting.Subscribe(x =>
            {
                Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(UiPresentingRankedDown)}");
                // Down means the seed rank is better than the final rank, for example seeded 2nd
                // and finished 4th. It also requires a positive QualificationTime, so a row with a
                // rank but no qualifying time counts as neither up, flat nor down.
                UiPresentingRankedDown = Presenting.ToList().SelectMany(a => a.GroupCollection).SelectMany(c => c.PresentingLaneItemCollection).Where(e => e.FinalTime > 0 && e.RaceItemRaw.RankByQualifyingTime > 0 && e.RaceItemRaw.RankByQualifyingTime < e.RaceItemRaw.RankByFinalTime && e.RaceItemRaw.QualificationTime > 0).Count();
                UiPresentingVisibleRankedDown = UiPresentingRankedDown > 0;
            });
                        
            // The shared meet view model is resolved once. This handler stays attached for the
            // lifetime of that service instance.
            MeetInformationViewModel.ModelUpdated += MeetInformationViewModel_ModelUpdated;
        }

        /// <summary>
        /// Runs when the meet itself changes. Everything tied to the previous meet is dropped,
        /// including the selected swimmers and clubs, so the next LoadData finds nothing selected
        /// and returns early.
        /// </summary>
        private void MeetInformationViewModel_ModelUpdated()
        {
            Logger.ModuleCalled();

            MainThread.BeginInvokeOnMainThread(() =>
            {
                UiTitle = string.Empty;
                UiSubTitle = string.Empty;
                // Swimmers and SwimClubs are plain lists with no change notification; only the
                // Presenting collections notify the UI.
                Swimmers.Clear();
                SwimClubs.Clear();
                Presenting.Clear();
                PresentingFlatCollection.Clear();
                _race.Clear();
            });
        }

        /// <summary>
        /// FromEventPattern is cold, so each of the nine Subscribe calls adds its own
        /// CollectionChanged handler and its own 100 ms throttle timer.
        /// </summary>
        private System.IObservable<EventPattern<System.Collections.Specialized.NotifyCollectionChangedEventArgs>> ObservableCollectionChangedPresenting { get; }
        
        /// <summary>
        /// A refresh only starts when a meet is selected and at least one swimmer or club is
        /// chosen. It always bypasses the cache, because ExecuteRefreshAsyncCommand passes true to
        /// LoadData.
        /// </summary>
        public override void ViewModelDidAppear()
        {
            base.ViewModelDidAppear();

            if (!string.IsNullOrEmpty(MeetInformationViewModel.Id))
            {
                if ((SwimClubs?.Count > 0) || Swimmers.Count > 0)
                {
                    // Fire-and-forget: the returned task is not awaited, so this method returns
                    // before loading starts, and errors inside LoadData surface through the
                    // observable's error handler.
                    Task.Run(() => ExecuteRefreshAsyncCommand());
                }
            }
        }

        public override void ViewModelDidDisappear()
        {
            base.ViewModelDidDisappear();
            return;
        }        

        /// <summary>
        /// Builds the class layout. Events are ordered by SortRating and then by number, and each
        /// event holds one group per ClassName. Inside a class, rows are ordered by Place, class
        /// rank and name. LINQ GroupBy keeps the order in which keys first appear, so the sorting
        /// done before grouping carries through to the groups. Lane items are built with display
        /// mode 2.
        /// </summary>
        private PresentingCollection PresentingGroupByClass(List<RaceItem> races)
        {
            using (Logger.BeginScope(TAG))
            {
                Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(PresentingGroupByClass)}");

                // The event key pairs number with description. One event number with two
                // descriptions therefore produces two PresentingItems.
                return new(new UiObservableRangeCollection<PresentingItem>(races.OrderBy(raceEventItem => raceEventItem.SortRating).ThenBy(raceEventItem => raceEventItem.EventNumber)
            .GroupBy(raceEventItem => new { raceEventItem.EventNumber, raceEventItem.EventDescription })
            .Select(eventGroup => new PresentingItem()
            {
                EventText = eventGroup.Key.EventDescription,
                GroupCollection = new UiObservableRangeCollection<PresentingItemCollection>(eventGroup.OrderBy(raceGroupItem => raceGroupItem.ClassName).ThenBy(raceGroupItem => raceGroupItem.Place).ThenBy(raceGroupItem => raceGroupItem.RankByClass).ThenBy(raceGroupItem => raceGroupItem.LastName).ThenBy(raceGroupItem => raceGroupItem.FirstName)
                    .GroupBy(raceGroupItem => new { raceGroupItem.ClassName })
                    .Select(classGroup => new PresentingItemCollection()
                    {
                        CollectionText = classGroup.Key.ClassName,
                        PresentingLaneItemCollection = new UiObservableRangeCollection<PresentingLaneItem>(classGroup.Select(x => new PresentingLaneItem(x, 2)).ToList())
                    }))
            })));
            }
        }

        /// <summary>
        /// Builds the heat layout with display mode 1. Groups are ordered by heat and then lane,
        /// and each group is labelled by its heat.
        /// </summary>
        private PresentingCollection PresentingGroupByHeat(List<RaceItem> races)
        {
            using (Logger.BeginScope(TAG))
            {
                Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(PresentingGroupByHeat)}");

                // Keeps only the first race for each MedleyMeetEntryNumber, so several rows
                // sharing that number show once.
                return new(new UiObservableRangeCollection<PresentingItem>(races.GroupBy(x => x.MedleyMeetEntryNumber).Select(x => x.First())
            .OrderBy(raceEventItem => raceEventItem.SortRating).ThenBy(raceEventItem => raceEventItem.EventNumber)
            .GroupBy(raceEventItem => new { raceEventItem.EventNumber, raceEventItem.EventDescription })
            .Select(eventGroup => new PresentingItem()
            {
                EventText = eventGroup.Key.EventDescription,
                GroupCollection = new UiObservableRangeCollection<PresentingItemCollection>(eventGroup.OrderBy(raceGroupItem => raceGroupItem.HeatNumber).ThenBy(raceGroupItem => raceGroupItem.Lane).ThenBy(raceGroupItem => raceGroupItem.RankByQualifyingTime).ThenBy(raceGroupItem => raceGroupItem.LastName).ThenBy(raceGroupItem => raceGroupItem.FirstName)
                    .GroupBy(raceGroupItem => "Heat: " + raceGroupItem.HeatNumber.ToString(CultureInfo.InvariantCulture) + (raceGroupItem.EstimatedHeatStartTime > 0 ? ", start " + raceGroupItem.EstimatedHeatStartTime.TimeStampToString() : ""))
                    .Select(classGroup => new PresentingItemCollection()
                    {
                        CollectionText = classGroup.Key,
                        PresentingLaneItemCollection = new UiObservableRangeCollection<PresentingLaneItem>(classGroup.Select(x => new PresentingLaneItem(x, 1)).ToList())
                    }))
            })));
            }
        }

        /// <summary>
        /// Builds the race layout with display mode 3, deduplicating by MedleyMeetEntryNumber as
        /// the heat layout does. Every event gets exactly one group, keyed by an empty string,
        /// ordered by final rank, then qualifying rank, then name. The leading EventDescription key
        /// is constant within an event because the event group key includes the description.
        /// </summary>
        private PresentingCollection PresentingGroupByRace(List<RaceItem> races)
        {
            using (Logger.BeginScope(TAG))
            {
                Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(PresentingGroupByRace)}");

                return new(new UiObservableRangeCollection<PresentingItem>(races.GroupBy(x => x.MedleyMeetEntryNumber).Select(x => x.First())
            .OrderBy(raceEventItem => raceEventItem.SortRating).ThenBy(raceEventItem => raceEventItem.EventNumber)
            .GroupBy(raceEventItem => new { raceEventItem.EventNumber, raceEventItem.EventDescription })
            .Select(eventGroup => new PresentingItem()
            {
                EventText = eventGroup.Key.EventDescription,
                GroupCollection = new UiObservableRangeCollection<PresentingItemCollection>(eventGroup.OrderBy(raceGroupItem => raceGroupItem.EventDescription).ThenBy(raceGroupItem => raceGroupItem.RankByFinalTime).ThenBy(raceGroupItem => raceGroupItem.RankByQualifyingTime).ThenBy(raceGroupItem => raceGroupItem.LastName).ThenBy(raceGroupItem => raceGroupItem.FirstName)
                    .GroupBy(raceGroupItem => "")
                    .Select(classGroup => new PresentingItemCollection()
                    {
                        CollectionText = classGroup.Key,
                        PresentingLaneItemCollection = new UiObservableRangeCollection<PresentingLaneItem>(classGroup.Select(x => new PresentingLaneItem(x, 3)).ToList())
                    }))
            })));
            }
        }
       
        /// <summary>
        /// Created once and never replaced. Sorts update it through ReplaceRange, so bindings and
        /// the Rx event subscriptions keep pointing at the same instance.
        /// </summary>
        private PresentingCollection _presenting = new();

        public PresentingCollection Presenting
        {
            get => _presenting;
        }

        /// <summary>
        /// The flattened form of Presenting for list views, with a RaceItemHeader always inserted
        /// at index 0 after each sort.
        /// </summary>
        private UiObservableRangeCollection<ObservableObject> _presentingFlat = new();

        public UiObservableRangeCollection<ObservableObject> PresentingFlatCollection
        {
            get => _presentingFlat;            
        }

        /// <summary>
        /// Chooses a layout per event instead of one for the whole meet. The races are split by
        /// event number in SortRating order, and each event's rows pick class, heat or race
        /// grouping. The token is checked before each event and once more before publishing. A
        /// cancelled run returns without touching either display collection.
        /// </summary>
        private void SortByAuto(CancellationToken? cts = default,[System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = "")
        {
            using (Logger.BeginScope(TAG))
            {
                Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(SortByAuto)} called from {callerMemberName}");

                // Grouping here uses only EventNumber, whereas the layout builders group by number
                // and description.
                var raceEvents = _race.OrderBy(raceEventItem => raceEventItem.SortRating).ThenBy(raceEventItem => raceEventItem.EventNumber).ThenBy(raceEventItem => raceEventItem.EventNumber).
                    GroupBy(raceEventItem => raceEventItem.EventNumber).Select(raceEventGroup => new { RaceEventGroupKey = raceEventGroup.Key, Races = raceEventGroup.ToList() }).ToList();

                PresentingCollection listToPresent = new();

                // The explicit RaisePropertyChanged notifies even when SortOrder was already Auto,
                // in which case the setter raises nothing.
                SortOrder = SortType.Auto;
                RaisePropertyChanged(nameof(SortOrder));                

                foreach (var race in raceEvents.ToList())
                {
                    if (cts.HasValue)
                    {
                        if (cts.Value.IsCancellationRequested)
                        {
                            return;
                        }
                    }

                    // The RowSource checks are tried in a fixed order of precedence. Any row with
                    // 4 selects the class layout. Otherwise any 2, 3 or 5 selects heats, and
                    // otherwise any 1 selects the race layout. An event whose rows carry none of
                    // these values is left out of the result.
                    if (race.Races.FirstOrDefault(x => x.RowSource == 4) != null)
                    {
                        if (cts.HasValue)
                        {
                            if (cts.Value.IsCancellationRequested)
                            {
                                return;
                            }
                        }

                        // The builder gets only this event's races, and only its first
                        // PresentingItem is kept. If the rows split into two descriptions, the
                        // second is dropped.
                        listToPresent.Add((PresentingGroupByClass(race.Races))[0]);
                    }
                    else if (race.Races.FirstOrDefault(x => x.RowSource == 2 || x.RowSource == 3 || x.RowSource == 5) != null)
                    {
                        if (cts.HasValue)
                        {
                            if (cts.Value.IsCancellationRequested)
                            {
                                return;
                            }
                        }

                        listToPresent.Add((PresentingGroupByHeat(race.Races))[0]);
                    }
                    else if (race.Races.FirstOrDefault(x => x.RowSource == 1) != null)
                    {
                        if (cts.HasValue)
                        {
                            if (cts.Value.IsCancellationRequested)
                            {
                                return;
                            }
                        }

                        listToPresent.Add((PresentingGroupByRace(race.Races))[0]);
                    }
                }

                if (cts.HasValue)
                {
                    if (cts.Value.IsCancellationRequested)
                    {
                        return;
                    }
                }

                // The flat list is rebuilt on the main thread after this method returns.
                // Presenting is replaced right away on the current thread, so for a short time the
                // two may differ.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    PresentingFlatCollection.ReplaceRange(listToPresent.Flatten());
                    PresentingFlatCollection.Insert(0, new RaceItemHeader());
                });

                // This replacement raises the collection events that drive the throttled counter
                // subscriptions.
                Presenting.ReplaceRange(listToPresent);                
            }
        }

        /// <summary>
        /// Rebuilds the whole meet in the class layout. Cancellation is checked only after the list
        /// is built, so a cancel skips publishing but not the grouping work.
        /// </summary>
        private void SortByClass(CancellationToken? cts = default)
        {
            SortOrder = SortType.ByClass;            

            var list = PresentingGroupByClass(_race.ToList());

            if (cts.HasValue)
            {
                if (cts.Value.IsCancellationRequested)
                {
                    return;
                }
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {                
                PresentingFlatCollection.ReplaceRange(list.Flatten());
                PresentingFlatCollection.Insert(0, new RaceItemHeader());
            });

            Presenting.ReplaceRange(list);
        }

        /// <summary>
        /// Same flow as SortByClass, using the heat layout.
        /// </summary>
        private void SortByHeat(CancellationToken? cts = default)
        {
            SortOrder = SortType.ByHeat;            

            var list = PresentingGroupByHeat(_race.ToList());

            if (cts.HasValue)
            {
                if (cts.Value.IsCancellationRequested)
                {
                    return;
                }
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                PresentingFlatCollection.ReplaceRange(list.Flatten());
                PresentingFlatCollection.Insert(0, new RaceItemHeader());
            });

            Presenting.ReplaceRange(list);
        }

        /// <summary>
        /// Same flow as SortByClass, using the race layout.
        /// </summary>
        private void SortByRace(CancellationToken? cts = default)
        {            
            SortOrder = SortType.ByRace;

            var list = PresentingGroupByRace(_race.ToList());

            if (cts.HasValue)
            {
                if (cts.Value.IsCancellationRequested)
                {
                    return;
                }
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                PresentingFlatCollection.ReplaceRange(list.Flatten());
                PresentingFlatCollection.Insert(0, new RaceItemHeader());
            });

            Presenting.ReplaceRange(list);
        }

        /// <summary>
        /// Runs a cache-bypassing load on the thread pool. The task completes once LoadData has
        /// subscribed, not when the data arrives.
        /// </summary>
        internal override async Task ExecuteRefreshAsyncCommand()
        {
            Logger.ModuleCalled();

            await Task.Run(() => LoadData(true)).ConfigureAwait(false);

            return;
        }

        /// <summary>
        /// Starts loading races for the selected swimmers and clubs and returns without waiting for
        /// them. The observable's callbacks do the updating, and the busy flag stays set until a
        /// result or an error arrives.
        /// </summary>
        internal void LoadData(bool clearCache = false)
        {
            Logger.ModuleCalled();
            // CancellationToken.None never reports cancellation. The checks in the callbacks and
            // in the sort methods that receive this token therefore never stop the work started
            // here.
            CancellationToken cancellationToken = CancellationToken.None;

            UiViewModelIsBussy = true;
            ViewModelLoadData?.Invoke();

            // Joins the ids into a comma-separated list, for example swimmers 12 and 40 give
            // "12,40". The club list is built the same way from SwimClubs.
            string swimmerIdsList = Swimmers != null ? string.Join(",", Swimmers?.Select(x => x.MeetSwimmerNumber)) : "";
            string swimClubIdsList = SwimClubs != null ? string.Join(",", SwimClubs?.Select(x => x.Id)) : "";

            // With no swimmers and no clubs, this clears the busy flag, raises ViewModelDataLoaded
            // and returns.
            if (string.IsNullOrEmpty(swimmerIdsList) && string.IsNullOrEmpty(swimClubIdsList))
            {
                UiViewModelIsBussy = false;
                ViewModelDataLoaded?.Invoke();
                return;
            }            

            // The singular endpoint is used when there is exactly one swimmer or when any club is
            // selected. Only several swimmers with no club use the plural endpoint: three swimmers
            // and no clubs go to GetSwimmersRacesObservable.
            var racesObservable = Swimmers == null || Swimmers.Count == 1 || (SwimClubs != null && SwimClubs.Any()) ?
                 _raceRestService.GetSwimmerRacesObservable(MeetInformationViewModel.Id, "0", swimClubIdsList, swimmerIdsList, cancellationToken, clearCache)
                 : _raceRestService.GetSwimmersRacesObservable(MeetInformationViewModel.Id, "0", swimClubIdsList, swimmerIdsList, cancellationToken, clearCache);

            // Each emitted result replaces all displayed races through UpdateRace. A null result
            // leaves the current data in place, but still ends the busy state and raises
            // ViewModelDataLoaded.
            racesObservable.Subscribe(returnedRace =>
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    if (returnedRace != null)
                    {
                        UpdateRace(returnedRace, cancellationToken);
                    }
                }
                UiViewModelIsBussy = false;
                ViewModelDataLoaded?.Invoke();
            },
           ex =>
           {
               // Errors are matched by the simple type name of the exception, so subclasses with
               // other names fall through to the default branch.
               switch (ex.GetType().Name)
               {
                   case nameof(Refit.ApiException):
                       // A 404 from the API is treated as "no races". An empty set is passed to
                       // UpdateRace, which clears _race and redraws empty lists in the current
                       // layout.
                       if (((Refit.ApiException)ex).StatusCode == HttpStatusCode.NotFound)
                       {
                           Logger.LogInformation(ex.Message, ex);
                           UpdateRace(new HashSet<RaceItem>(), cancellationToken);
                       }
                       else
                       {
                           Logger.InformationException(ex, nameof(LoadData));
                       }

                       ViewModelDataLoaded?.Invoke();
                       break;

                   // Connectivity, timeout and JSON parse failures are logged as warnings only.
                   // The displayed data stays as it was and no event is raised.
                   case nameof(Polly.Timeout.TimeoutRejectedException):
                   case nameof(HttpRequestException):
                   case nameof(System.IO.IOException):
                   case nameof(System.Net.Sockets.SocketException):
                   case nameof(WebException):
                   case nameof(System.Text.Json.JsonException):
                       //No network connection
                       Logger.LogWarning(ex.Message, ex);
                       break;

                   // Cancellations are logged at information level and leave the data unchanged.
                   case nameof(TaskCanceledException):
                   case nameof(OperationCanceledException):
                       Logger.LogInformation(ex.Message, ex);
                       break;

                   // Unclassified errors log which endpoint was chosen, using the same condition
                   // as the selection above, and are passed on to NetworkException listeners.
                   default:
                       Logger.CriticalException(ex, Swimmers == null || Swimmers.Count == 1 || (SwimClubs != null && SwimClubs.Any()) ? nameof(_raceRestService.GetSwimmerRacesObservable) : nameof(_raceRestService.GetSwimmersRacesObservable));
                       NetworkException?.Invoke(ex);
                       break;
               }

               // Runs after every error branch, so the busy flag is cleared whatever kind of
               // failure occurred.
               UiViewModelIsBussy = false;
           });
        }

        /// <summary>
        /// Replaces the stored races with the new batch and redraws them in the current layout.
        /// Before storing, each race gets its day, session and sort rank from EventSortingList, and
        /// that rank drives the event order in every layout.
        /// </summary>
        private void UpdateRace(IEnumerable<RaceItem> raceCollection, CancellationToken cancellationToken)
        {
            using (Logger.BeginScope(TAG))
            {
                Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(UpdateRace)} {raceCollection.Count()}");

                if (raceCollection != null)
                {
                    _race.Clear();

                    // With no sorting data, races keep whatever SortRating, MeetDay and
                    // MeetSession they arrived with.
                    if (EventSortingList.Count > 0)
                    {
                        foreach (var race in raceCollection.ToList())
                        {
                            EventSortingModel? eventSorting = EventSortingList.FirstOrDefault(x => x.EventNumber == race.EventNumber);
                            // A race is only updated when a matching event exists with a positive
                            // EventNumber. The RaceItem objects are modified in place.
                            if (eventSorting?.EventNumber > 0)
                            {
                                race.MeetDay = eventSorting.DayNumber;
                                race.MeetSession = eventSorting.SessionNumber;
                                race.SortRating = eventSorting.SortValue;
                            }
                        }
                    }
                    
                    // _race was emptied above, so after this line it holds exactly this batch.
                    _race.AddRange(raceCollection);

                    // Redraws in the last chosen layout, so a refresh does not reset the user's
                    // sort choice. An unrecognised value is drawn as Auto.
                    switch (SortOrder)
                    {
                        case SortType.ByClass:
                            SortByClass(cancellationToken);
                            break;
                        case SortType.ByHeat:
                            SortByHeat(cancellationToken);
                            break;
                        case SortType.ByRace:
                            SortByRace(cancellationToken);
                            break;
                        case SortType.Auto:
                            SortByAuto(cancellationToken);
                            break;
                        default:
                            SortByAuto(cancellationToken);
                            break;
                    }                    
                }
            }
        }        

        /// <summary>
        /// Event order data built by AddSortingData. It is read by UpdateRace only, so sorting data
        /// must be set before races arrive to affect them.
        /// </summary>
        private List<EventSortingModel> EventSortingList { get; set; } = new();

        /// <summary>
        /// Selected swimmers. LoadData joins their MeetSwimmerNumber values into the id list.
        /// </summary>
        public List<SwimmerItem> Swimmers { get; } = new();

        /// <summary>
        /// Selected clubs. Having any of them forces the singular race endpoint.
        /// </summary>
        public List<SwimClubItem> SwimClubs { get; } = new();        

        /// <summary>
        /// Raw races behind both display collections. It is cleared by Clear, by meet changes and
        /// by UpdateRace, and read again by each sort.
        /// </summary>
        private readonly List<RaceItem> _race = new();
        
        /// <summary>
        /// Synchronous sort command, created on first access. It can only run while not busy, and
        /// it redraws on the calling thread between raising and clearing the busy flag.
        /// </summary>
        private Command _sortByAuto;
        public Command SortByAutoCommand => _sortByAuto ??= new(() =>
                                                    {
                                                        Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(SortByAutoCommand)}");
                                                        UiViewModelIsBussy = true;
                                                        // CanExecuteChanged is raised on the main thread so
                                                        // bound controls disable while the sort runs.
                                                        // Because the post is queued, the control may not
                                                        // update until the sort has finished.
                                                        MainThread.BeginInvokeOnMainThread(() => SortByAutoCommand.RaiseCanExecuteChanged());

                                                        SortByAuto();

                                                        UiViewModelIsBussy = false;
                                                        MainThread.BeginInvokeOnMainThread(() => SortByAutoCommand.RaiseCanExecuteChanged());


                                                    }, () => UiViewModelIsBussy == false);

        private Command _sortByHeat;
        public Command SortByHeatCommand => _sortByHeat ??= new(() =>
                                                    {
                                                        Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(SortByHeatCommand)}");
                                                        UiViewModelIsBussy = true;
                                                        MainThread.BeginInvokeOnMainThread(() => SortByHeatCommand.RaiseCanExecuteChanged());
                                                        SortByHeat();
                                                        UiViewModelIsBussy = false;
                                                        MainThread.BeginInvokeOnMainThread(() => SortByHeatCommand.RaiseCanExecuteChanged());

                                                    }, () => UiViewModelIsBussy == false);

        private Command _sortByRace;
        public Command SortByRaceCommand => _sortByRace ??= new(() =>
                                                    {
                                                        Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(SortByRaceCommand)}");
                                                        UiViewModelIsBussy = true;
                                                        MainThread.BeginInvokeOnMainThread(() => SortByRaceCommand.RaiseCanExecuteChanged());
                                                        SortByRace();
                                                        UiViewModelIsBussy = false;
                                                        MainThread.BeginInvokeOnMainThread(() => SortByRaceCommand.RaiseCanExecuteChanged());

                                                    }, () => UiViewModelIsBussy == false);

        private Command _sortByClass;
        public Command SortByClassCommand => _sortByClass ??= new(() =>
                                                    {
                                                        Logger.LogTrace($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(SortByClassCommand)}");
                                                        UiViewModelIsBussy = true;
                                                        MainThread.BeginInvokeOnMainThread(() => SortByClassCommand.RaiseCanExecuteChanged());
                                                        SortByClass();
                                                        UiViewModelIsBussy = false;
                                                        MainThread.BeginInvokeOnMainThread(() => SortByClassCommand.RaiseCanExecuteChanged());

                                                    }, () => UiViewModelIsBussy == false);

        /// <summary>
        /// Async form of the auto sort, created in the constructor.
        /// </summary>
        public IAsyncCommand SortByAutoAsyncCommand { get; }

        internal async Task ExecuteSortByAutoAsyncCommand()
        {
            // The finally block clears the busy flag even when the sort throws, and the exception
            // still reaches the awaiting command.
            try
            {
                UiViewModelIsBussy = true;

                await Task.Run(() => SortByAuto()).ConfigureAwait(false);
            }
            finally
            {
                UiViewModelIsBussy = false;
            }
        }

        public IAsyncCommand SortByHeatAsyncCommand { get; }

        /// <summary>
        /// Same busy handling as the auto sort, running SortByHeat on the thread pool.
        /// </summary>
        internal async Task ExecuteSortByHeatAsyncCommand()
        {
            try
            {
                UiViewModelIsBussy = true;

                await Task.Run(() => SortByHeat()).ConfigureAwait(false);
            }
            finally
            {
                UiViewModelIsBussy = false;
            }
        }

        public IAsyncCommand SortByClassAsyncCommand { get; }

        /// <summary>
        /// Same busy handling, running SortByClass on the thread pool.
        /// </summary>
        internal async Task ExecuteSortByClassAsyncCommand()
        {
            try
            {
                UiViewModelIsBussy = true;

                await Task.Run(() => SortByClass()).ConfigureAwait(false);
            }
            finally
            {
                UiViewModelIsBussy = false;
            }
        }

        public IAsyncCommand SortByRaceAsyncCommand { get; }

        /// <summary>
        /// Same busy handling, running SortByRace on the thread pool.
        /// </summary>
        internal async Task ExecuteSortByRaceAsyncCommand()
        {
            try
            {
                UiViewModelIsBussy = true;

                await Task.Run(() => SortByRace()).ConfigureAwait(false);
            }
            finally
            {
                UiViewModelIsBussy = false;
            }
        }

        /// <summary>
        /// Builds the event order used by UpdateRace: days counted from the meet's first event, and
        /// a SortValue that lists today's and later events before past ones. It does nothing for
        /// null input or a meet with no sessions, and the previous list is then kept.
        /// </summary>
        public void AddSortingData(MeetEvents meetEvents)
        {
            if (meetEvents == null || !meetEvents.Sessions.Any())
            {
                return;
            }
            // The earliest event date over all sessions is the base for day numbers.
            var startDate = meetEvents.Sessions.SelectMany(x => x.MeetEvents).Min(x => x.EventDate);

            // Events before today get key 1 and the rest key 0, so past events sink to the end,
            // followed by session and event number. DayNumber counts whole days from startDate
            // plus one: events two days after the first date are on day 3.
            List<EventSortingModel> sortingData = meetEvents.Sessions.SelectMany(x => x.MeetEvents)
                .OrderBy(x => x.EventDate < DateTime.Now.Date ? 1 : 0).ThenBy(x => x.Session).ThenBy(x => x.EventNumber)
                .Select(x => new EventSortingModel()
                {
                    DayNumber = (int)x.EventDate.Subtract(startDate).TotalDays + 1,
                    EventDate = x.EventDate,
                    EventDescription = x.EventDescription,
                    EventNumber = (int)x.EventNumber,
                    NumberOfHeats = x.AntallHeat,
                    SessionNumber = x.Session
                }).ToList();

            // SortValue is the position in the order above, starting at 0, which becomes
            // SortRating on matching races.
            int sortValue = 0;
            foreach (EventSortingModel eventSortingModel in sortingData.ToList())
            {
                eventSortingModel.SortValue = sortValue++;
            }

            // The old list is replaced only after it is fully built. Races already loaded keep
            // their previous ranks until the next UpdateRace.
            EventSortingList = sortingData;
        }
    }
}
