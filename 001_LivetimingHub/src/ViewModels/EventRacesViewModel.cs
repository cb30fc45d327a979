/*
 * Loads the races of the event RaceId in the meet named by MeetInformationViewModel.Id, keeps the
 * latest list in _race, and regroups it for display whenever data arrives or a sort command runs.
 * A load starts on the thread pool when the screen appears, when RaceId changes while the screen
 * is shown, or on refresh, which also asks the service to clear its cache. Sort copies the list
 * under a lock, chooses a grouping, and writes the result both as a tree in Presenting and
 * flattened into PresentingFlatCollection. Service errors are sorted by exception type name, and
 * only unlisted types raise NetworkException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LivetimingHub.Helpers;
using LivetimingHub.Models;
using LivetimingHub.Services;
using Microsoft.Extensions.Logging;
using MvvmHelpers;
using MvvmHelpers.Commands;
using MvvmHelpers.Interfaces;
using Refit;
using Xamarin.Essentials;

namespace LivetimingHub.ViewModels
{
    /// <summary>
    /// The races of one event, grouped as SwimmerRacesMeetViewModel groups a swimmer's races.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    public class EventRacesViewModel : BaseViewModel, IEventRacesViewModel
    {
        readonly IRacesRestService _raceRestService;
        /// <summary>
        /// Locked because the subscription callback writes this list while sort commands on pool
        /// threads read it. Sort works only on a copy.
        /// </summary>
        readonly List<RaceItem> _race = new();
        /// <summary>
        /// Kept so a reload re-sorts in the last chosen order. An Auto order is picked again
        /// against the new data.
        /// </summary>
        SortType _sortOrder;

        ILogger<EventRacesViewModel> Logger { get; }

        public event Action<Exception> NetworkException;
        public event Action ViewModelLoadData;
        public event Action ViewModelDataLoaded;

        /// <summary>
        /// Looked up in the service provider on every read.
        /// </summary>
        static IMeetInformationViewModel MeetInformationViewModel => (IMeetInformationViewModel)ServicesConfiguration.ServiceProvider.GetService(typeof(IMeetInformationViewModel));

        static IMeetEventsViewModel MeetEventsViewModel => (IMeetEventsViewModel)ServicesConfiguration.ServiceProvider.GetService(typeof(IMeetEventsViewModel));

        long _raceId;

        /// <summary>
        /// The event shown; changing it while the screen is shown loads that event's races.
        /// </summary>
        public long RaceId
        {
            get => _raceId;
            set
            {
                if (_raceId == value)
                    return;
                _raceId = value;
                // While the screen is hidden, only the id is stored, and the next
                // ViewModelDidAppear loads it.
                if (ViewModelIsVisible)
                    _ = Task.Run(() => LoadData());
            }
        }

        public SortType SortOrder
        {
            get => _sortOrder;
            set => UiSetProperty(ref _sortOrder, value);
        }

        public PresentingCollection Presenting { get; } = new();

        public UiObservableRangeCollection<ObservableObject> PresentingFlatCollection { get; } = new();

        public IAsyncCommand SortByAutoAsyncCommand { get; }
        public IAsyncCommand SortByHeatAsyncCommand { get; }
        public IAsyncCommand SortByClassAsyncCommand { get; }
        public IAsyncCommand SortByRaceAsyncCommand { get; }

        public EventRacesViewModel(IRacesRestService raceRestService, ILogger<EventRacesViewModel> logger)
        {
            Logger = logger;
            Logger.ClassInitialized(nameof(EventRacesViewModel));
            _raceRestService = raceRestService ?? throw new ArgumentNullException(nameof(raceRestService));
            // Each sort runs Sort on the thread pool, off the calling thread.
            SortByAutoAsyncCommand = new AsyncCommand(() => Task.Run(() => Sort(SortType.Auto)));
            SortByHeatAsyncCommand = new AsyncCommand(() => Task.Run(() => Sort(SortType.ByHeat)));
            SortByClassAsyncCommand = new AsyncCommand(() => Task.Run(() => Sort(SortType.ByClass)));
            SortByRaceAsyncCommand = new AsyncCommand(() => Task.Run(() => Sort(SortType.ByRace)));
        }

        public override void ViewModelDidAppear()
        {
            Logger.ModuleCalled();
            // Checked before the base call sets the flag, so a second appear while already visible
            // does not start a second load.
            if (!ViewModelIsVisible)
            {
                _ = Task.Run(() => LoadData());
            }
            base.ViewModelDidAppear();
        }

        internal override async Task ExecuteRefreshAsyncCommand()
        {
            Logger.ModuleCalled();
            await Task.Run(() => LoadData(true)).ConfigureAwait(false);
        }

        internal void LoadData(bool clearCache = false)
        {
            Logger.ModuleCalled();
            // Without a meet id the method returns before raising any event or setting the busy
            // flag.
            if (string.IsNullOrEmpty(MeetInformationViewModel.Id))
            {
                return;
            }

            ViewModelLoadData?.Invoke();
            UiViewModelIsBussy = true;
            // The id is formatted with the invariant culture. UpdateRace runs for each list the
            // observable delivers, and no completion handler is given.
            _raceRestService.GetEventRacesObservable(MeetInformationViewModel.Id, RaceId.ToString(CultureInfo.InvariantCulture), CancellationToken.None, clearCache)
                .Subscribe(races =>
                {
                    UpdateRace(races);
                    UiViewModelIsBussy = false;
                    ViewModelDataLoaded?.Invoke();
                }, ex =>
                {
                    // The match is on the type's short name, so a derived type with its own name
                    // falls to default. For example, TaskCanceledException needs its own case even
                    // though it derives from OperationCanceledException.
                    switch (ex.GetType().Name)
                    {
                        case nameof(ApiException):
                            if (((ApiException)ex).StatusCode == HttpStatusCode.NotFound)
                            {
                                // An event without races shows an empty list.
                                Logger.LogInformation(ex.Message, ex);
                                // The empty list still goes through Sort, which leaves a single
                                // header row for the event.
                                UpdateRace(new List<RaceItem>());
                            }
                            else
                            {
                                // For other API statuses the list keeps its previous content, but
                                // ViewModelDataLoaded is still raised below.
                                Logger.InformationException(ex, nameof(LoadData));
                            }
                            ViewModelDataLoaded?.Invoke();
                            break;
                        case nameof(Polly.Timeout.TimeoutRejectedException):
                        case nameof(HttpRequestException):
                        case "IOException":
                        case "SocketException":
                        case "WebException":
                        case "JsonException":
                            // Transport, timeout and parse failures are only logged. No event is
                            // raised and the old list stays.
                            Logger.LogWarning(ex.Message, ex);
                            break;
                        case "TaskCanceledException":
                        case "OperationCanceledException":
                            Logger.LogInformation(ex.Message, ex);
                            break;
                        default:
                            Logger.CriticalException(ex, nameof(IRacesRestService.GetEventRacesObservable));
                            NetworkException?.Invoke(ex);
                            break;
                    }
                    // Runs for every error case, so the busy flag never stays set after a failure.
                    UiViewModelIsBussy = false;
                });
        }

        void UpdateRace(IEnumerable<RaceItem> races)
        {
            // A null delivery keeps the old list and does not re-sort.
            if (races == null)
                return;
            lock (_race)
            {
                _race.Clear();
                _race.AddRange(races);
            }
            Sort(SortOrder);
        }

        /// <summary>
        /// Groups the event's races in the given order. Auto picks by the races' state: results by class,
        /// heats while any lane is started, ready or closed, otherwise the entries by race.
        /// </summary>
        void Sort(SortType sortType)
        {
            List<RaceItem> races;
            lock (_race)
                races = _race.ToList();
            // The requested value is stored, so Auto stays selected even though a concrete
            // grouping is chosen below.
            SortOrder = sortType;
            if (sortType == SortType.Auto)
            {
                // Results take precedence. With lanes at 3 and 4 this picks ByClass. With all
                // lanes at 1, or no races at all, it picks ByRace.
                sortType = races.Any(x => x.RowSource == 4) ? SortType.ByClass
                    : races.Any(x => x.RowSource == 2 || x.RowSource == 3 || x.RowSource == 5) ? SortType.ByHeat
                    : SortType.ByRace;
            }
            var list = sortType switch
            {
                SortType.ByClass => PresentingGroupByClass(races),
                SortType.ByHeat => PresentingGroupByHeat(races),
                _ => PresentingGroupByRace(races),
            };
            // An event without races keeps its header row, which holds the way to the other events.
            if (list.Count == 0)
                list.Add(new PresentingItem { EventText = MeetEventsViewModel?.MeetEvents?.Sessions.SelectMany(x => x.MeetEvents).FirstOrDefault(x => x.EventNumber == RaceId)?.EventDescription });
            // The flat list is queued to the main thread without waiting, so it can update after
            // Sort has returned.
            MainThread.BeginInvokeOnMainThread(() => PresentingFlatCollection.ReplaceRange(list.Flatten()));
            Presenting.ReplaceRange(list);
        }

        /// <summary>
        /// Makes one item per event number and description. Within each event it applies the order
        /// and then splits by groupText. GroupBy keeps groups in the order their first row appears,
        /// so the order decides the group order. For example, rows in heats 2 and 1 ordered by heat
        /// give "Heat: 1" and then "Heat: 2". The sortOrder value is passed to every lane item.
        /// </summary>
        static PresentingCollection Group(IEnumerable<RaceItem> races, Func<IEnumerable<RaceItem>, IEnumerable<RaceItem>> order, Func<RaceItem, string> groupText, byte sortOrder) =>
            new(new UiObservableRangeCollection<PresentingItem>(races
                .GroupBy(raceEventItem => new { raceEventItem.EventNumber, raceEventItem.EventDescription })
                .Select(eventGroup => new PresentingItem()
                {
                    EventText = eventGroup.Key.EventDescription,
                    GroupCollection = new UiObservableRangeCollection<PresentingItemCollection>(order(eventGroup)
                        .GroupBy(groupText)
                        .Select(group => new PresentingItemCollection()
                        {
                            CollectionText = group.Key,
                            PresentingLaneItemCollection = new UiObservableRangeCollection<PresentingLaneItem>(group.Select(x => new PresentingLaneItem(x, sortOrder)).ToList())
                        }))
                })));

        /// <summary>
        /// Keeps every row, with no merging by entry number.
        /// </summary>
        static PresentingCollection PresentingGroupByClass(List<RaceItem> races) =>
            Group(races, e => e.OrderBy(x => x.ClassName).ThenBy(x => x.Place).ThenBy(x => x.RankByClass).ThenBy(x => x.LastName).ThenBy(x => x.FirstName), x => x.ClassName, 2);

        /// <summary>
        /// One row per entry, the first in list order. A header reads "Heat: 3, start " plus the
        /// formatted time when the start estimate is above 0, and "Heat: 3" otherwise.
        /// </summary>
        static PresentingCollection PresentingGroupByHeat(List<RaceItem> races) =>
            Group(races.GroupBy(x => x.MedleyMeetEntryNumber).Select(x => x.First()),
                e => e.OrderBy(x => x.HeatNumber).ThenBy(x => x.Lane).ThenBy(x => x.RankByQualifyingTime).ThenBy(x => x.LastName).ThenBy(x => x.FirstName),
                x => "Heat: " + x.HeatNumber.ToString(CultureInfo.InvariantCulture) + (x.EstimatedHeatStartTime > 0 ? ", start " + x.EstimatedHeatStartTime.TimeStampToString() : ""), 1);

        /// <summary>
        /// One unnamed group per event, ordered by final rank and then by qualifying rank.
        /// </summary>
        static PresentingCollection PresentingGroupByRace(List<RaceItem> races) =>
            Group(races.GroupBy(x => x.MedleyMeetEntryNumber).Select(x => x.First()),
                e => e.OrderBy(x => x.RankByFinalTime).ThenBy(x => x.RankByQualifyingTime).ThenBy(x => x.LastName).ThenBy(x => x.FirstName), x => "", 3);
    }
}
