/*
 * Keeps a flat list of race rows for the current meet and publishes them to the bindable
 * Presenting collection as sections, one per event and heat. LoadData subscribes to the races
 * service, UpdateRace replaces the list, and SortByHeat rebuilds every section from it; a meet
 * change empties both the list and the sections. A live-heat message runs UpdateHeatCommand, which
 * fetches live lane results for heats 1 to N of one event and patches matching rows in place
 * without rebuilding the sections. NeedsUpdate starts a full reload when events earlier in the
 * list look unfinished. The busy flag is set by LoadData and cleared in its callbacks, and
 * UpdateHeatCommand can only execute while it is clear.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using LivetimingHub.Helpers;
using LivetimingHub.Messages;
using LivetimingHub.Models;
using LivetimingHub.Services;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using Refit;
using Xamarin.Essentials;

namespace LivetimingHub.ViewModels
{
    /// <summary>
    /// The Xamarin Preserve attribute keeps every member from being stripped by the Android linker,
    /// including members reached only through bindings or reflection.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    public class LiveEventRacesViewModel : MvvmHelpers.BaseViewModel, ILiveEventRacesViewModel
    {
        private ILogger<LiveEventRacesViewModel> Logger { get; }

        /// <summary>
        /// Resolved from the service provider on every access rather than stored, so each read of
        /// the meet id goes through this lookup.
        /// </summary>
        private static IMeetInformationViewModel MeetInformationViewModel => (IMeetInformationViewModel) ServicesConfiguration.ServiceProvider.GetService(typeof(IMeetInformationViewModel));
        
        /// <summary>
        /// Declared with new, these events hide the base class's events of the same name; a handler
        /// attached through a base-typed reference goes to the base event and never sees these
        /// raises.
        /// </summary>
        public new event Action<Exception> NetworkException;

        public new event Action ViewModelLoadData;

        public new event Action ViewModelDataLoaded;

        /// <summary>
        /// Bound section list; SortByHeat swaps its whole contents in one ReplaceRange rather than
        /// editing it item by item.
        /// </summary>
        public PresentingLiveEventCollection Presenting { get; } = new PresentingLiveEventCollection();

        /// <summary>
        /// Rows in the order the service returned them; NeedsUpdate depends on this order, and
        /// UpdateHeatCommand mutates these row objects in place.
        /// </summary>
        private readonly List<RaceItem> _race = new List<RaceItem>();

        private SortType _sortOrder;

        private readonly IRacesRestService _raceRestService;
        private readonly ILiveHeatRaceCollectionRestService _liveHeatRaceCollectionRestService;

        /// <summary>
        /// Besides storing the services, registers for live-heat messages and for meet updates, so
        /// this instance reacts to both for as long as those registrations hold.
        /// </summary>
        public LiveEventRacesViewModel(IRacesRestService raceRestService,
            ILiveHeatRaceCollectionRestService liveHeatRaceCollectionRestService,
            ILogger<LiveEventRacesViewModel> logger)
        {
            Logger = logger;
            Logger.ClassInitialized(nameof(LiveEventRacesViewModel));

            _raceRestService = raceRestService;
            _liveHeatRaceCollectionRestService = liveHeatRaceCollectionRestService;
            Messenger.Default.Register<LiveHeatChangedMessage>(this, OnLiveHeatChangedMessage);
            MeetInformationViewModel.ModelUpdated += MeetInformationViewModel_ModelUpdated;
        }

        /// <summary>
        /// Presenting is cleared through the main thread because it is bound to the UI, while _race
        /// is cleared at once on the calling thread, so for a moment the sections can still show
        /// rows that are already gone.
        /// </summary>
        private void MeetInformationViewModel_ModelUpdated()
        {
            Logger.ModuleCalled();
            MainThread.BeginInvokeOnMainThread(() => Presenting.Clear());
            _race.Clear();
        }

        /// <summary>
        /// Ignores the message when no meet is selected; otherwise it passes the previous event and
        /// heat on as the two-element array UpdateHeatCommand expects.
        /// </summary>
        private void OnLiveHeatChangedMessage(LiveHeatChangedMessage obj)
        {
            Logger.ModuleWithIdCalled(MeetInformationViewModel.Id);
            if (MeetInformationViewModel.Id == null)
            {
                return;
            }

            Analytics.TrackEvent("DocumentViewModel", new Dictionary<string, string>
            {
                {"Action", "OnLiveHeatChangedMessage"},
                {"Id", MeetInformationViewModel.Id}
            });

            using (Logger.BeginScope("OnLiveHeatChangedMessage"))
            {
                UpdateHeatCommand.Execute(new int[] {obj.PreviousEvent, obj.PresiousHeat});
            }
        }

        /// <summary>
        /// Builds sections from rows. Rows sharing a MedleyMeetEntryNumber collapse to the first
        /// one. Sorting is by event and heat, both descending, then lane, qualifying rank and name
        /// ascending. GroupBy keeps the order in which keys first appear, so sections follow that
        /// sort. Rows for event 3 heat 1, event 3 heat 2 and event 2 heat 1 give "Øvelse: 3, Heat:
        /// 2", then "Øvelse: 3, Heat: 1", then "Øvelse: 2, Heat: 1".
        /// </summary>
        private PresentingLiveEventCollection PresentingGroupByHeat(List<RaceItem> races)
        {
            Logger.ModuleWithIdCalled(MeetInformationViewModel.Id);

            // The key also includes EventDescription, so rows with the same event and heat but
            // different descriptions end up in separate sections that show identical text.
            var list = races
                .GroupBy(x => x.MedleyMeetEntryNumber)
                .Select(x => x.First())
                .OrderByDescending(raceEventItem => raceEventItem.EventNumber)
                .ThenByDescending(raceEventItem => raceEventItem.HeatNumber)
                .ThenBy(raceEventItem => raceEventItem.Lane)
                .ThenBy(raceEventItem => raceEventItem.RankByQualifyingTime)
                .ThenBy(raceEventItem => raceEventItem.LastName)
                .ThenBy(raceEventItem => raceEventItem.FirstName)
                .GroupBy(raceEventItem => new
                {
                    raceEventItem.EventNumber,
                    raceEventItem.EventDescription,
                    raceEventItem.HeatNumber
                })
                .Select(eventGroup => new
                {
                    SectionText = $"Øvelse: {eventGroup.Key.EventNumber}, Heat: {eventGroup.Key.HeatNumber}",
                    eventGroup.Key.EventNumber,
                    eventGroup.Key.HeatNumber,
                    Races = eventGroup.ToList()
                })
                .ToList();

            var presentingLiveEventCollection = new PresentingLiveEventCollection();

            foreach (var eventRow in list.ToList())
            {
                var presentingLiveEventItem = new PresentingLiveEventItem
                {
                    SectionText = eventRow.SectionText,
                    EventNumber = eventRow.EventNumber,
                    HeatNumber = eventRow.HeatNumber
                };

                foreach (var raceItem in eventRow.Races.ToList())
                {
                    presentingLiveEventItem.PresentingLaneItemCollection.Add(new PresentingLaneItem(raceItem, 1));
                }

                presentingLiveEventCollection.Add(presentingLiveEventItem);
            }

            return presentingLiveEventCollection;
        }

        /// <summary>
        /// Runs after each UpdateRace; it records the sort type and replaces all sections from a
        /// snapshot of _race.
        /// </summary>
        private void SortByHeat()
        {
            Logger.ModuleWithIdCalled(MeetInformationViewModel.Id);

            SortOrder = SortType.ByHeat;
            var query = PresentingGroupByHeat(_race.ToList()).ToList();
            Presenting.ReplaceRange(query);
        }

        public SortType SortOrder
        {
            get => _sortOrder;
            set => this.UiSetProperty(ref _sortOrder, value);
        }

        /// <summary>
        /// Pushes LoadData onto the thread pool; results are applied by the subscription callbacks
        /// inside LoadData, not by this method.
        /// </summary>
        internal override async Task ExecuteRefreshAsyncCommand()
        {
            Logger.ModuleCalled();
            Analytics.TrackEvent("LiveEventRacesViewModel",
                new Dictionary<string, string>
                {
                    {"Action", "ExecuteRefreshAsyncCommand"},
                    {"Id", MeetInformationViewModel.Id}
                });

            await Task.Run(() =>
            {
                LoadData();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches every race row for the current meet. While the busy flag is set,
        /// UpdateHeatCommand's can-execute check returns false. Exceptions thrown while setting up
        /// the subscription are caught below; failures of the request itself arrive through the
        /// error callback.
        /// </summary>
        internal void LoadData()
        {
            try
            {
                Logger.ModuleWithIdCalled(MeetInformationViewModel.Id);

                var cancellationToken = CancellationToken.None;

                ViewModelLoadData?.Invoke();
                UiViewModelIsBussy = true;

                _raceRestService.GetEventRacesObservable(
                    MeetInformationViewModel.Id,
                    "0",
                    cancellationToken).Subscribe(returnedRace =>
                {
                    // A null result leaves the current rows untouched, but the busy flag is still
                    // cleared and the loaded event is still raised.
                    if (returnedRace != null && !cancellationToken.IsCancellationRequested)
                    {
                        UpdateRace(returnedRace);
                    }

                    UiViewModelIsBussy = false;
                    ViewModelDataLoaded?.Invoke();
                }, ex =>
                {
                    // The switch matches on the short type name, so it catches any exception class
                    // with one of these names, whatever its namespace, but not subclasses with
                    // other names.
                    switch (ex.GetType().Name)
                    {
                        // For a Refit API error, a 404 is logged as information and any other
                        // status through InformationException. Either way, the rows are replaced
                        // with an empty set, so the view shows no sections, and listeners are told
                        // loading finished.
                        case "ApiException":
                            if (((ApiException) ex).StatusCode == HttpStatusCode.NotFound)
                            {
                                Logger.LogInformation(ex.Message, ex);
                            }
                            else
                            {
                                Logger.InformationException(ex);
                            }

                            UpdateRace(new HashSet<RaceItem>());
                            ViewModelDataLoaded?.Invoke();

                            break;
                        // Transient transport and parsing failures are only logged as warnings.
                        // Existing rows stay, and ViewModelDataLoaded is not raised.
                        case "TimeoutRejectedException":
                        case "HttpRequestException":
                        case "IOException":
                        case "SocketException":
                        case "WebException":
                        case "JsonException":
                            Logger.LogWarning(ex.Message, ex);
                            break;
                        case "TaskCanceledException":
                        case "OperationCanceledException":
                            Logger.LogInformation(ex.Message, ex);
                            break;
                        // Any other error is logged as critical and handed to NetworkException
                        // subscribers.
                        default:
                            Logger.CriticalException(ex, "GetLiveHeatRaceCollectionObservable");
                            NetworkException?.Invoke(ex);
                            break;
                    }


                    // Reached by every error branch, so a failed request never leaves the view
                    // model busy.
                    UiViewModelIsBussy = false;
                });
            }
            catch (Exception ex)
            {
                Logger.CriticalException(ex);
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    ["Call"] = nameof(_raceRestService.GetEventRacesObservable),
                    ["Id"] = MeetInformationViewModel.Id
                });
                // The callbacks above clear the busy flag once data or an error arrives; a failed
                // set-up clears it here.
                UiViewModelIsBussy = false;
            }
        }

        /// <summary>
        /// Replaces the whole row list with the incoming rows and rebuilds the sections; a null
        /// input changes nothing. Exceptions are logged and reported, not rethrown, so a failure
        /// inside SortByHeat can leave _race updated while Presenting still shows the old sections.
        /// </summary>
        private void UpdateRace(IEnumerable<RaceItem> race)
        {
            try
            {
                Logger.ModuleWithIdCalled(MeetInformationViewModel.Id);

                using (Logger.BeginScope("UpdateRace"))
                {
                    if (race == null)
                    {
                        return;
                    }

                    _race.Clear();
                    _race.AddRange(race);

                    SortByHeat();
                }
            }
            catch (Exception ex)
            {
                Logger.CriticalException(ex);
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Created lazily on first access; the ?? assignment then returns the same command every
        /// time.
        /// </summary>
        private MvvmHelpers.Commands.Command<int[]> _needsUpdate;

        /// <summary>
        /// Expects [event, heat] and can only execute while the view is not visible. It finds the
        /// first row of that event and heat, then looks at the rows before it in _race. If any
        /// earlier event other than this one looks unfinished, it reloads everything in the
        /// background.
        /// </summary>
        public MvvmHelpers.Commands.Command<int[]> NeedsUpdate
        {
            get
            {
                return _needsUpdate ?? (_needsUpdate = new MvvmHelpers.Commands.Command<int[]>( eventHeatArray =>
                    {
                        try
                        {
                            Logger.ModuleWithIdCalled(MeetInformationViewModel.Id);

                            if (eventHeatArray == null)
                            {
                                return;
                            }

                            using (Logger.BeginScope($"{_needsUpdate}"))
                            {
                                Logger.LogDebug($"[{Thread.CurrentThread.ManagedThreadId}] NeedsUpdate");

                                var eventHeatRaceRow = _race.FirstOrDefault(x =>
                                    x.EventNumber == eventHeatArray[0] && x.HeatNumber == eventHeatArray[1]);

                                if (eventHeatRaceRow == null)
                                {
                                    return;
                                }

                                // The matched row came from _race itself, so IndexOf returns the
                                // position of that first match.
                                var raceEventIndex = _race.IndexOf(eventHeatRaceRow);

                                if (raceEventIndex < 0)
                                {
                                    return;
                                }

                                // Only rows before the matched one are considered, from other
                                // events, with a RowSource below 5; they are grouped per event and
                                // each group keeps its highest RowSource.
                                var eventList = _race.Take(raceEventIndex)
                                    .Where(x => x.EventNumber != eventHeatRaceRow.EventNumber &&
                                                x.RowSource < 5)
                                    .GroupBy(x => x.EventNumber).Select(z => new
                                        {EventNumber = z.Key, MaxRowSource = z.Max(a => a.RowSource)}).ToList();

                                // Example: if the rows before the match are event 1 with RowSource
                                // 4 and event 2 with RowSource 2 and 3, event 1's maximum is 4 and
                                // event 2's is 3. Only event 2 counts as unfinished, so a reload
                                // starts. Rows with RowSource 5 or above were filtered out first,
                                // so they never raise a maximum.
                                var unfinishedEvents = eventList
                                    .Where(i => i.MaxRowSource < 4).ToList();

                                if (unfinishedEvents.Count > 0 && _race.Count > 0)
                                {
                                    // Fire-and-forget; LoadData catches its own set-up exceptions.
                                    Task.Run(() =>
                                    {
                                        LoadData();
                                    });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.CriticalException(ex);
                            Crashes.TrackError(ex);
                        }
                    },
                    eventHeatArray => !ViewModelIsVisible));
            }
        }

        private MvvmHelpers.Commands.Command<int[]> _updateHeatCommand;
        /// <summary>
        /// Requests live lane results for one event and applies them to existing rows. It can only
        /// execute while no full load is in progress, and it raises CanExecuteChanged on the main
        /// thread both before the requests and in finally.
        /// </summary>
        public MvvmHelpers.Commands.Command<int[]> UpdateHeatCommand
        {
            get
            {
                return _updateHeatCommand ?? (_updateHeatCommand = new MvvmHelpers.Commands.Command<int[]>( eventHeatArray =>
                {
                    try
                    {
                        Logger.ModuleWithIdCalled(MeetInformationViewModel.Id);

                        var cancellationToken = CancellationToken.None;

                        if (eventHeatArray == null ||
                            string.IsNullOrEmpty(MeetInformationViewModel.Id))
                        {
                            return;
                        }

                        using (Logger.BeginScope("UpdateHeatCommand"))
                        {
                            MainThread.BeginInvokeOnMainThread(() => UpdateHeatCommand.RaiseCanExecuteChanged());

                            // Arrays of any other length are ignored. For [5, 3], three requests
                            // go out, for event 5 heats 1, 2 and 3; a heat value of 0 or less
                            // sends none.
                            if (eventHeatArray.Length == 2)
                            {
                                for (var heatNumber = 1; heatNumber <= eventHeatArray[1]; heatNumber++)
                                {
                                    // Event and heat are formatted with the invariant culture so
                                    // the request text does not depend on the device locale.
                                    _liveHeatRaceCollectionRestService
                                        .GetLiveHeatRaceCollectionObservable(MeetInformationViewModel.Id,
                                            eventHeatArray[0].ToString(CultureInfo.InvariantCulture),
                                            heatNumber.ToString(CultureInfo.InvariantCulture), cancellationToken).Subscribe(liveHeatCollection =>
                                        {
                                            if (liveHeatCollection != null)
                                            {
                                                foreach (var laneItem in liveHeatCollection.ToList())
                                                {
                                                    // Rows are matched by lane, event and heat. Lanes
                                                    // with no matching row are skipped, and matched rows
                                                    // are updated in place through UpdateLive, without
                                                    // rebuilding Presenting.
                                                    var raceRow = _race.FirstOrDefault(x =>
                                                        x.Lane == laneItem.Lane &&
                                                        x.EventNumber == laneItem.EventNumber &&
                                                        x.HeatNumber == laneItem.HeatNumber);

                                                    if (raceRow == null)
                                                    {
                                                        continue;
                                                    }

                                                    if (laneItem != null)
                                                    {
                                                        raceRow.UpdateLive(laneItem);
                                                    }
                                                }

                                                // Raised once for each heat response that is not
                                                // null, so one command can raise it several times.
                                                ViewModelDataLoaded?.Invoke();
                                            }
                                        }, ex =>
                                        {
                                            // Compares full type names: Polly timeouts and HTTP
                                            // request failures are logged as warnings, while
                                            // everything else is logged as an error and sent to
                                            // crash reporting. Rows and the busy flag are left as
                                            // they were.
                                            if (ex.GetType().ToString() == "Polly.Timeout.TimeoutRejectedException" ||
                                                ex.GetType().ToString() == "System.Net.Http.HttpRequestException")
                                            {
                                                Logger.WarningException(ex);
                                            }
                                            else
                                            {
                                                Logger.ErrorException(ex);
                                                Crashes.TrackError(ex);
                                            }
                                        });
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.CriticalException(ex);
                        Crashes.TrackError(ex);
                    }
                    finally
                    {
                        MainThread.BeginInvokeOnMainThread(() => UpdateHeatCommand.RaiseCanExecuteChanged());
                    }
                }, eventHeatArray => !UiViewModelIsBussy));
            }
        }
    }
}
