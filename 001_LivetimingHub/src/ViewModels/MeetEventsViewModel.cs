/*
 * Keeps the event list for the meet currently selected in the shared meet-information view model,
 * and lets callers step forward and backward through events and heats. The constructor subscribes
 * to that view model's ModelUpdated event. Each meet change then clears the sessions on the main
 * thread and reloads on a worker thread; appearing and refresh also start LoadData. LoadData
 * subscribes to the rest service's observable and copies each result into the one MeetEvents
 * instance on the main thread. It then rebuilds a sorted event list. A load raises
 * ViewModelLoadData at its start and, depending on the outcome, ViewModelDataLoaded or
 * NetworkException.
 */
using MvvmHelpers;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

using LivetimingHub.DTOModels;
using LivetimingHub.Helpers;
using LivetimingHub.Models;
using LivetimingHub.Services;

using Microsoft.AppCenter.Analytics;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

using Refit;

using Xamarin.Essentials;

using SwimLaneLive.Client;

namespace LivetimingHub.ViewModels
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class MeetEventsViewModel : BaseViewModel, IMeetEventsViewModel
    {
        private ILogger<MeetEventsViewModel> Logger { get; }
        /// <summary>
        /// Rebuilt from scratch by SortEvents after every update, with one entry per event in
        /// display order.
        /// </summary>
        private List<EventSortingModel> SortedMeetEventList { get; } = new();
        private readonly IMeetEventsRestService _meetEventRestService;
        /// <summary>
        /// UpdateMeetEvents fills this single instance in place rather than reassigning it, so
        /// anything holding it or its Sessions collection sees new data.
        /// </summary>
        private MeetEvents _meetEvents = new();

        /// <summary>
        /// Looked up from the service provider on every access instead of being injected and
        /// stored.
        /// </summary>
        private static IMeetInformationViewModel MeetInformationViewModel { get => (IMeetInformationViewModel)ServicesConfiguration.ServiceProvider.GetService(typeof(IMeetInformationViewModel)); }

        public event Action<Exception> NetworkException;
        public event Action ViewModelLoadData;
        public event Action ViewModelDataLoaded;

        public MeetEventsViewModel(IMeetEventsRestService meetEventRestService, ILogger<MeetEventsViewModel> logger)
        {
            Logger = logger; Logger.ClassInitialized(nameof(MeetEventsViewModel));
            _meetEventRestService = meetEventRestService ?? throw new ArgumentNullException(nameof(meetEventRestService));

            // From here on, any change of the selected meet clears and reloads this view model.
            MeetInformationViewModel.ModelUpdated += MeetInformationViewModel_ModelUpdated;
        }

        /// <summary>
        /// Method to update event when anything happen to the MeetInformationViewModel
        /// </summary>
        private void MeetInformationViewModel_ModelUpdated()
        {
            Logger.ModuleCalled(nameof(MeetInformationViewModel_ModelUpdated));
            // The clear is posted to the main thread because Sessions is a collection the UI may
            // observe. The reload runs on a pool thread, so the code that raised ModelUpdated
            // returns at once.
            MainThread.BeginInvokeOnMainThread(() => { MeetEvents.Sessions.Clear(); });
            Task.Run(() => { LoadData(); });
        }

        public MeetEvents MeetEvents { get => _meetEvents; set => SetProperty(ref _meetEvents, value); }

        /// <summary>
        /// Titles of all events across all sessions, in session order. It is an empty list when
        /// MeetEvents or Sessions is null.
        /// </summary>
        public List<string> MeetEventsTitle => MeetEvents?.Sessions?.SelectMany(x => x.MeetEvents).Select(x => x.EventDescription).ToList() ?? new List<string>();

        public MeetEventItem GetNextMeetEventItem(MeetEventItem meetEventItem)
        {
            var events = _meetEvents.Sessions.SelectMany(x => x.MeetEvents).ToList();
            // FindIndex takes the first event with that number and returns -1 if none matches.
            // With events 1, 2 and 3 loaded, an unknown number gives -1, which is below Count - 1,
            // so event 1 is returned.
            var currentIndex = events.FindIndex(x => x.EventNumber == meetEventItem.EventNumber);
            // At the last event, the given item is returned unchanged, so callers can detect the
            // end by comparing event numbers.
            return currentIndex < events.Count - 1 ? events[currentIndex + 1] : meetEventItem;
        }

        public MeetEventItem GetPreviousMeetEventItem(MeetEventItem meetEventItem)
        {
            var events = _meetEvents.Sessions.SelectMany(x => x.MeetEvents).ToList();
            var currentIndex = events.FindIndex(x => x.EventNumber == meetEventItem.EventNumber);
            // At the first event, or when the number isn't found (-1), the given item is returned
            // unchanged.
            return currentIndex > 0 ? events[currentIndex - 1] : meetEventItem;
        }

        public MeetEventHeatItem GetNextMeetEventHeat(int eventNumber, int heatNumber)
        {
            var nextMeetEventHeat = new MeetEventHeatItem(new MeetEventItem());
            var events = _meetEvents.Sessions.SelectMany(x => x.MeetEvents).ToList();
            var currentIndex = events.FindIndex(x => x.EventNumber == eventNumber);

            // An event number that isn't loaded yields an item whose EventNumber is -1.
            if (currentIndex < 0)
            {
                nextMeetEventHeat.MeetEventItem.EventNumber = -1;
                return nextMeetEventHeat;
            }

            var currentMeetEventItem = events[currentIndex];
            // At or past the event's AntallHeat, this moves to heat 1 of the next event. For
            // example, event 5 with AntallHeat 3 and heat 3 gives event 6, heat 1, while heat 2
            // gives event 5, heat 3. At the last event, GetNextMeetEventItem returns the same
            // item, so the heat stays as given.
            if (heatNumber >= currentMeetEventItem.AntallHeat)
            {
                nextMeetEventHeat.MeetEventItem = GetNextMeetEventItem(currentMeetEventItem);
                nextMeetEventHeat.Heat = nextMeetEventHeat.MeetEventItem.EventNumber != currentMeetEventItem.EventNumber ? 1 : heatNumber;
            }
            else
            {
                nextMeetEventHeat.MeetEventItem = currentMeetEventItem;
                nextMeetEventHeat.Heat = heatNumber + 1;
            }

            return nextMeetEventHeat;
        }

        public MeetEventHeatItem GetPreviousMeetEventHeat(int eventNumber, int heatNumber)
        {
            var previousMeetEventHeat = new MeetEventHeatItem(new MeetEventItem());
            var events = _meetEvents.Sessions.SelectMany(x => x.MeetEvents).ToList();
            var currentIndex = events.FindIndex(x => x.EventNumber == eventNumber);

            if (currentIndex < 0)
            {
                previousMeetEventHeat.MeetEventItem.EventNumber = -1;
                return previousMeetEventHeat;
            }

            var currentMeetEventItem = events[currentIndex];
            // Heat 1 or lower moves to the last heat of the previous event. For example, event 6
            // heat 1, after event 5 with AntallHeat 3, gives event 5 heat 3. At the first event
            // the heat stays as given.
            if (heatNumber <= 1)
            {
                previousMeetEventHeat.MeetEventItem = GetPreviousMeetEventItem(currentMeetEventItem);
                previousMeetEventHeat.Heat = previousMeetEventHeat.MeetEventItem.EventNumber != currentMeetEventItem.EventNumber ? previousMeetEventHeat.MeetEventItem.AntallHeat : heatNumber;
            }
            else
            {
                previousMeetEventHeat.MeetEventItem = currentMeetEventItem;
                previousMeetEventHeat.Heat = heatNumber - 1;
            }

            return previousMeetEventHeat;
        }
        
        public override void ViewModelDidAppear()
        {
            Analytics.TrackEvent(nameof(MeetEventsViewModel), new Dictionary<string, string> { { "Action", nameof(ViewModelDidAppear) }, { "Id", MeetInformationViewModel.Id ?? string.Empty } });
            // Loads only while ViewModelIsVisible is still false and a meet is selected; without a
            // meet Id there is nothing to request.
            if (!ViewModelIsVisible && !string.IsNullOrEmpty(MeetInformationViewModel.Id))
            {
                Task.Run(() => { LoadData(); });
            }
            base.ViewModelDidAppear();
        }

        internal override async Task ExecuteRefreshAsyncCommand()
        {
            Analytics.TrackEvent(nameof(MeetEventsViewModel), new Dictionary<string, string> { { "Action", nameof(ExecuteRefreshAsyncCommand) }, { "Id", MeetInformationViewModel.Id ?? string.Empty } });
            Logger.ModuleCalled(nameof(ExecuteRefreshAsyncCommand));
            // Unlike the other callers, this passes clearCache as true.
            await Task.Run(() => { LoadData(true); }).ConfigureAwait(false);
        }

        internal void LoadData(bool clearCache = false)
        {
            // With no meet selected, the method returns without raising any event or touching the
            // busy flag.
            if (string.IsNullOrEmpty(MeetInformationViewModel.Id))
            {
                return;
            }

            var cancellationToken = new CancellationToken();
            ViewModelLoadData?.Invoke();
            // Set before subscribing. Both the value and error callbacks clear it again.
            UiViewModelIsBussy = true;
            // Each value the observable emits is copied in and followed by ViewModelDataLoaded.
            _meetEventRestService.GetMeetEventObservable(MeetInformationViewModel.Id, cancellationToken, clearCache).Subscribe(returnedMeetEvents =>
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    UpdateMeetEvents(returnedMeetEvents);
                }
                UiViewModelIsBussy = false;
                ViewModelDataLoaded?.Invoke();
            }, ex =>
            {
                // Exceptions are matched by the simple type name only, so a subclass with a
                // different name falls through to the default case.
                switch (ex.GetType().Name)
                {
                    case nameof(ApiException):
                        // A 404 is treated as a meet with no events. The current data is
                        // overwritten with an empty MeetEvents, whose sessions are empty.
                        if (((ApiException)ex).StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            UpdateMeetEvents(new MeetEvents());
                            Logger.LogInformation(ex.Message, ex);
                        }
                        else
                        {
                            Logger.InformationException(ex, nameof(LoadData));
                        }

                        ViewModelDataLoaded?.Invoke();
                        break;
                    // Transient network and parse failures are logged, and the load ends with
                    // ViewModelDataLoaded.
                    case nameof(Polly.Timeout.TimeoutRejectedException):
                    case nameof(HttpRequestException):
                    case "IOException":
                    case "SocketException":
                    case "WebException":
                    case "JsonException":
                        Logger.LogWarning(ex.Message, ex);
                        ViewModelDataLoaded?.Invoke();
                        break;
                    // Cancellations are only logged. ViewModelDataLoaded is not raised for them.
                    case "TaskCanceledException":
                    case "OperationCanceledException":
                        Logger.LogInformation(ex.Message, ex);
                        break;
                    // Any other failure is logged as critical and handed to NetworkException
                    // listeners, without ViewModelDataLoaded.
                    default:
                        Logger.CriticalException(ex, "GetMeetEventObservable");
                        NetworkException?.Invoke(ex);
                        break;
                }
                // Runs after every error case, so the busy flag never stays set after a failed
                // load.
                UiViewModelIsBussy = false;
            });
        }

        private void UpdateMeetEvents(MeetEvents meetEvents)
        {
            // A null result is ignored, and the data already shown stays in place.
            if (meetEvents != null)
            {
                // Copied field by field into the existing object on the main thread, because bound
                // UI may observe it.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    MeetEvents.Id = meetEvents.Id;
                    MeetEvents.Name = meetEvents.Name;
                    MeetEvents.Location = meetEvents.Location;
                    MeetEvents.Organizer = meetEvents.Organizer;
                    MeetEvents.StartDate = meetEvents.StartDate;
                    MeetEvents.EndDate = meetEvents.EndDate;
                    MeetEvents.Lanes = meetEvents.Lanes;
                    MeetEvents.PressurePlates = meetEvents.PressurePlates;
                    MeetEvents.AdjustLaneNumbering = meetEvents.AdjustLaneNumbering;
                    MeetEvents.QualificationStartDate = meetEvents.QualificationStartDate;
                    MeetEvents.QualificationEndDate = meetEvents.QualificationEndDate;
                    MeetEvents.PreviousMedleyLivetimingCodes = meetEvents.PreviousMedleyLivetimingCodes;
                    MeetEvents.MedleyLivetimingCode = meetEvents.MedleyLivetimingCode;
                    MeetEvents.MedleyLivetimingPath = meetEvents.MedleyLivetimingPath;
                    MeetEvents.MedleyNsfMeetId = meetEvents.MedleyNsfMeetId;
                    MeetEvents.MedleyMeetNumber = meetEvents.MedleyMeetNumber;
                    MeetEvents.NumberOfLanes = meetEvents.NumberOfLanes;
                    MeetEvents.NumberOfPlates = meetEvents.NumberOfPlates;
                    MeetEvents.PoolSize = meetEvents.PoolSize;
                    MeetEvents.LowestLaneNumber = meetEvents.LowestLaneNumber;
                    MeetEvents.UpdateTimeStamp = meetEvents.UpdateTimeStamp;
                    MeetEvents.ShowDocuments = meetEvents.ShowDocuments;
                    MeetEvents.ShowHeatList = meetEvents.ShowHeatList;
                    MeetEvents.ShowResultList = meetEvents.ShowResultList;
                    MeetEvents.ShowStartList = meetEvents.ShowStartList;
                    MeetEvents.ShowTimeSchedule = meetEvents.ShowTimeSchedule;
                    MeetEvents.ShowTimeScheduleHeat = meetEvents.ShowTimeScheduleHeat;
                    MeetEvents.IsLicensed = meetEvents.IsLicensed;
                    // ReplaceRange swaps the whole content of the existing collection rather than
                    // assigning a new one.
                    MeetEvents.Sessions.ReplaceRange(meetEvents.Sessions);
                    // Sorted on the main thread after the copy, so it reads the new sessions.
                    SortEvents();
                });
            }
        }

        private void SortEvents()
        {
            SortedMeetEventList.Clear();
            // With no events in any session the sorted list stays empty. An empty flattened event
            // list would otherwise make Min throw.
            if (MeetEvents?.Sessions?.SelectMany(x => x.MeetEvents).Any() == false)
            {
                return;
            }

            if (MeetEvents?.Sessions is not null)
            {
                // Earliest event date in the meet. Day numbers below count from it.
                var minDate = MeetEvents.Sessions.ToList().SelectMany(x => x.MeetEvents).Min(x => x.EventDate);
                var index = 0;
                // Events dated before today sort last, then the rest sort by date, session and
                // event number. On day 2 of a three-day meet, days 2 and 3 come first and day 1
                // comes after them.
                foreach (var item in MeetEvents.Sessions.ToList().SelectMany(x => x.MeetEvents).OrderBy(x => x?.EventDate < DateTime.Now.Date ? 1 : 0).ThenBy(x => x.EventDate).ThenBy(x => x.Session).ThenBy(x => x.EventNumber).ToList())
                {
                    index++;
                    // DayNumber truncates the whole days since minDate and adds 1. An event 36
                    // hours after minDate gives 1.5, truncated to 1, so DayNumber is 2. SortValue
                    // runs from 1 upward in the order above.
                    SortedMeetEventList.Add(new EventSortingModel
                    {
                        DayNumber = (int)item.EventDate.Subtract(minDate).TotalDays + 1,
                        EventDate = item.EventDate,
                        EventDescription = item.EventDescription,
                        EventNumber = (int)item.EventNumber,
                        SessionNumber = item.Session,
                        SortValue = index,
                    });
                }
            }
        }
    }
}
