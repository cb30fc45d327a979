/*
 * Drives a live race display. A background loop polls a live function for an update id and a start
 * id, turns a rising start id into a local race clock, and loads the current heat's lanes into
 * PresentingLanes, which are either updated in place or rebuilt on the main thread. An hourly Rx
 * subscription works out the offset between local time and server time, and the loop acts on
 * changes only after that offset is set. Appearing starts the loop with a fresh cancellation
 * source and a stopwatch timer; disappearing, a meet change or a refresh stops the clock and lanes
 * and cancels the loop. Choosing a heat by hand leaves live mode, so the live collection fetch is
 * skipped and the chosen heat stays shown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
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
using MvvmHelpers.Commands;
using Refit;
using Xamarin.Essentials;

namespace LivetimingHub.ViewModels;

/// <summary>
/// Preserve with AllMembers keeps every member of the class from being removed by the
/// Xamarin.Android linker.
/// </summary>
[Android.Runtime.Preserve(AllMembers = true)]
public class LiveViewModel : MvvmHelpers.BaseViewModel, ILiveViewModel
{
    #region Fields

    /// <summary>
    /// Fetches the whole live race collection for a meet; used by OnLiveRaceCollectionUpdated, and
    /// only while in live mode.
    /// </summary>
    readonly ILiveRaceCollectionRestService _liveRaceCollectionRestService;
    /// <summary>
    /// Fetches one chosen heat; used by SetLiveHeat and by the next and previous heat commands.
    /// </summary>
    readonly ILiveHeatRaceCollectionRestService _liveHeatRaceCollectionRestService;
    /// <summary>
    /// One message instance is reused for every send, so its Previous and Current fields carry over
    /// between sends. MessageNeedsToBeSent acts as an arm flag shared by the EventNumber and
    /// HeatNumber setters.
    /// </summary>
    readonly LiveHeatChangedMessage _liveHeatChangedMessage = new();
    /// <summary>
    /// When true, lanes are shown in descending lane order; flipped by ToggleRaceOrder.
    /// </summary>
    bool _raceOrderReverse;
    string _pageTitleText = string.Empty;
    bool _showEstimatedTime;
    long _raceStartDateTimeNowTimeOfDayTicks;
    /// <summary>
    /// Raises StopWatchTimeText on each tick: every 1000 ms while idle and every 100 ms while a
    /// race runs.
    /// </summary>
    Timer _raceStopWatchTimer;
    string _eventDescription = string.Empty;
    int _eventNumber;
    int _heatNumber;
    int _heatEstimatedStartTime;
    /// <summary>
    /// Milliseconds added to the local CET time of day to estimate server time; recomputed hourly
    /// by the constructor subscription.
    /// </summary>
    long _ltmServerTimeDelta;
    /// <summary>
    /// Starts in live mode; set false once a heat is chosen by hand or stepped to.
    /// </summary>
    bool _isLive = true;
    /// <summary>
    /// Stays false until the first server time offset arrives. The polling loop reads no start id
    /// before that.
    /// </summary>
    bool _timeIsSet;
    /// <summary>
    /// Its token is passed to the hourly subscription so Dispose can end it.
    /// </summary>
    readonly CancellationTokenSource _serverTimeDeltaSubscription = new();

    #endregion

    #region Constructors

    /// <summary>
    /// Wires meet change notifications and starts the hourly server time offset subscription. The
    /// polling loop itself starts only when the view appears or the meet changes while visible.
    /// </summary>
    public LiveViewModel(ILiveRaceCollectionRestService liveRaceCollectionRestService, ILiveHeatRaceCollectionRestService liveHeatRaceCollectionRestService, IMeetEventsViewModel meetEventsViewModel, IApiSwimLaneLiveBlob apiSwimLaneLiveBlob, IApiSwimLaneLiveFunction apiSwimLaneLiveFunction, ILogger<LiveViewModel> logger)
    {
        Logger = logger;
        ApiSwimLaneLiveBlob = apiSwimLaneLiveBlob ?? throw new ArgumentNullException(nameof(apiSwimLaneLiveBlob));
        ApiSwimLaneLiveFunction = apiSwimLaneLiveFunction ?? throw new ArgumentNullException(nameof(apiSwimLaneLiveFunction));
        _liveRaceCollectionRestService = liveRaceCollectionRestService ?? throw new ArgumentNullException(nameof(liveRaceCollectionRestService));
        _liveHeatRaceCollectionRestService = liveHeatRaceCollectionRestService;

        Logger.ClassInitialized(nameof(LiveViewModel));

        VmMeetEvents = meetEventsViewModel;

        // A meet change routes to MeetInformationViewModel_ModelUpdated, which resets the clock
        // and lanes and restarts polling when visible.
        MeetInformationViewModel.ModelUpdated += MeetInformationViewModel_ModelUpdated;

        // StartWith(0) makes the first fetch run at once instead of after an hour. Select plus
        // Concat runs each GetServerTimeDelta call in turn, so results arrive in order. If any
        // call fails, the error handler logs it and, as with any Rx sequence, the subscription
        // ends, so no later hourly update runs.
        Observable.Interval(TimeSpan.FromHours(1)).StartWith(0).Select(_ => ApiSwimLaneLiveBlob.GetServerTimeDelta(CancellationToken.None)).Concat().Subscribe(delta =>
        {
            var ntpTime = InternetDateTime.GetNetworkTime();
            var localTime = DateTime.UtcNow;
            // The offset is reset first. If local and network time are exactly equal, it stays 0
            // and the server delta is not added.
            _ltmServerTimeDelta = 0;
            if (localTime > ntpTime && ntpTime.Date == localTime.Date)
            {
                // Local clock ahead of network time, so the gap is subtracted. Example: local 500
                // ms ahead and a server delta of 200 give -500 + 200 = -300 ms. The cast to int
                // happens before the negation, so fractional milliseconds are dropped.
                _ltmServerTimeDelta = (int)(localTime - ntpTime).TotalMilliseconds * -1;
                _ltmServerTimeDelta = _ltmServerTimeDelta + delta;
            }
            else if (localTime < ntpTime && ntpTime.Date == localTime.Date)
            {
                // Local clock behind, so the gap is added. Example: 400 ms behind with a delta of
                // 200 gives 600 ms.
                _ltmServerTimeDelta = (int)(ntpTime - localTime).TotalMilliseconds;
                _ltmServerTimeDelta = _ltmServerTimeDelta + delta;
            }
            else if (ntpTime.Date != localTime.Date)
            {
                // Across a date boundary, the network gap is not used and only the server delta
                // counts.
                _ltmServerTimeDelta = delta;
            }
            Logger.LogWarning("{localTime} {ntpTime} {delta}", localTime, ntpTime, TimeSpan.FromMilliseconds(_ltmServerTimeDelta));
            // Unblocks the polling loop in StartTask.
            _timeIsSet = true;
        }, ex =>
        {
            Logger.ErrorException(ex);
        }, _serverTimeDeltaSubscription.Token);
    }
    #endregion

    #region Properties

    private ILogger<LiveViewModel> Logger { get; }

    /// <summary>
    /// Looked up from the service provider on every access rather than held in a field.
    /// </summary>
    private static IMeetInformationViewModel MeetInformationViewModel => (IMeetInformationViewModel)ServicesConfiguration.ServiceProvider.GetService(typeof(IMeetInformationViewModel));

    public string PageTitleText
    {
        get => _pageTitleText;
        set => UiSetProperty(ref _pageTitleText, value);
    }
    public bool ShowEstimatedTime
    {
        get => _showEstimatedTime;
        set => UiSetProperty(ref _showEstimatedTime, value);
    }
    /// <summary>
    /// Local time of day, in ticks, at which the race started; 0 means no race is running. Any
    /// change also raises IsRunning.
    /// </summary>
    public long RaceStartDateTimeNowTimeOfDayTicks
    {
        get => _raceStartDateTimeNowTimeOfDayTicks;
        set
        {
            if (UiSetProperty(ref _raceStartDateTimeNowTimeOfDayTicks, value))
            {
                RaisePropertyChanged(nameof(IsRunning));
                Logger.LogDebug("[{ManagedThreadId}] {nameof}: {P1}", Thread.CurrentThread.ManagedThreadId, nameof(RaceStartDateTimeNowTimeOfDayTicks), value);
            }
        }
    }

    private IMeetEventsViewModel VmMeetEvents { get; }
    public int EventNumber
    {
        get => _eventNumber;
        set
        {
            if (UiSetProperty(ref _eventNumber, value))
            {
                // The first event seen has no earlier one, so PreviousEvent is set to the new
                // value itself.
                _liveHeatChangedMessage.PreviousEvent = _liveHeatChangedMessage.CurrentEvent > 0 ? _liveHeatChangedMessage.CurrentEvent : value;
                _liveHeatChangedMessage.CurrentEvent = value;
                // An event change on its own arms the flag instead of sending, so the HeatNumber
                // setter that follows sends once. OnLiveHeatUpdated sets EventNumber before
                // HeatNumber, so a change of event, with or without a heat change, yields one
                // send. If the flag is already armed, this setter sends and disarms instead.
                if (_liveHeatChangedMessage.MessageNeedsToBeSent)
                {
                    _liveHeatChangedMessage.MessageNeedsToBeSent = false;
                    Messenger.Default.Send(_liveHeatChangedMessage);
                }
                else
                {
                    _liveHeatChangedMessage.MessageNeedsToBeSent = true;
                }
            }
        }
    }
    public string EventDescription
    {
        get => _eventDescription;
        set => UiSetProperty(ref _eventDescription, value);
    }
    /// <summary>
    /// A changed heat always sends and disarms the message. An unchanged heat sends only if the
    /// event setter armed it just before.
    /// </summary>
    public int HeatNumber
    {
        get => _heatNumber;
        set
        {
            if (UiSetProperty(ref _heatNumber, value))
            {
                // As with events, the first heat seen is also recorded as the previous heat.
                _liveHeatChangedMessage.PresiousHeat = _liveHeatChangedMessage.CurrentHeat > 0 ? _liveHeatChangedMessage.CurrentHeat : value;
                _liveHeatChangedMessage.CurrentHeat = value;
                Messenger.Default.Send(_liveHeatChangedMessage);
                _liveHeatChangedMessage.MessageNeedsToBeSent = false;
            }
            else if (_liveHeatChangedMessage.MessageNeedsToBeSent)
            {
                _liveHeatChangedMessage.MessageNeedsToBeSent = false;
                Messenger.Default.Send(_liveHeatChangedMessage);
            }
        }
    }
    public int HeatEstimatedStartTime
    {
        get => _heatEstimatedStartTime;
        set => UiSetProperty(ref _heatEstimatedStartTime, value);
    }
    public bool IsRunning => RaceStartDateTimeNowTimeOfDayTicks > 0;
    /// <summary>
    /// The result is in milliseconds, because the tick difference is divided by
    /// TicksPerMillisecond. Example: a start at 10:00:00 and now at 10:00:05.250 give 5250. With no
    /// race running the start is 0, so the value is milliseconds since local midnight.
    /// </summary>
    public long RaceElapsedTimeTicks => (DateTime.Now.TimeOfDay.Ticks - RaceStartDateTimeNowTimeOfDayTicks) / TimeSpan.TicksPerMillisecond;

    public string StopWatchTimeText
    {
        get
        {
            // Not running: the value is the current time of day, formatted as a clock time.
            // Running: it is elapsed race time, formatted as a stopwatch stamp.
            if (!IsRunning)
            {
                return RaceElapsedTimeTicks.ClockTimeToString();
            }

            return RaceElapsedTimeTicks.TimeStampToString();
        }
    }

    public bool IsLive
    {
        get => _isLive;
        set => UiSetProperty(ref _isLive, value);
    }

    private IApiSwimLaneLiveBlob ApiSwimLaneLiveBlob { get; }
    private IApiSwimLaneLiveFunction ApiSwimLaneLiveFunction { get; }

    #endregion

    #region Events

    public event Action LiveRaceIsNotRunning;
    public event Action LiveRaceIsRunning;
    public event Action<Exception> NetworkException;
    public event Action ViewModelLoadData;
    public event Action ViewModelDataLoaded;

    #endregion

    #region Methods

    /// <summary>
    /// Stops the clock and every lane only if a stopwatch timer exists, then cancels the current
    /// polling loop. When visible, the clock and lanes are cleared on the main thread, a 1 s timer
    /// replaces the old one, and a new loop starts with a new cancellation source.
    /// </summary>
    private void MeetInformationViewModel_ModelUpdated()
    {
        if (_raceStopWatchTimer != null)
        {
            RaceStartDateTimeNowTimeOfDayTicks = 0;
            _raceStopWatchTimer?.Dispose();

            if (PresentingLanes is { } && PresentingLanes.Any())
            {
                // Each lane is stopped in parallel over a snapshot list of the collection.
                Parallel.ForEach(PresentingLanes.ToList(), lane =>
                {
                    lane.StopRace();
                });
            }
        }

        LiveCancellationSource.Cancel();

        if (ViewModelIsVisible)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                RaceStartDateTimeNowTimeOfDayTicks = 0;
                PresentingLanes?.Clear();
            });

            _raceStopWatchTimer?.Dispose();
            _raceStopWatchTimer = new Timer(OnTimerTick, null, 1000, 1000);

            // The old source has just been cancelled and stays cancelled, so the new loop needs
            // its own.
            LiveCancellationSource = new CancellationTokenSource();

            StartTask(LiveCancellationSource.Token);
        }
    }

    /// <summary>
    /// Enters live mode and starts polling. The clock reset and lane clear are posted to the main
    /// thread, so they may run after StartTask has begun.
    /// </summary>
    public override void ViewModelDidAppear()
    {
        Logger.ModuleWithIdCalled(MeetInformationViewModel.Id ?? string.Empty);
        Analytics.TrackEvent(nameof(LiveViewModel), new Dictionary<string, string> { { "Action", nameof(ViewModelDidAppear) }, { "Id", MeetInformationViewModel.Id ?? string.Empty } });
        IsLive = true;

        MainThread.BeginInvokeOnMainThread(() =>
        {
            RaceStartDateTimeNowTimeOfDayTicks = 0;
            PresentingLanes.Clear();
        });

        // Starts with idle 1 s ticks, so the shown time of day keeps moving.
        _raceStopWatchTimer?.Dispose();
        _raceStopWatchTimer = new Timer(OnTimerTick, null, 1000, 1000);

        LiveCancellationSource = new CancellationTokenSource();

        StartTask(LiveCancellationSource.Token);
        base.ViewModelDidAppear();
    }

    /// <summary>
    /// Stops the clock and lanes and leaves live mode only when a timer exists, that is after an
    /// appear or a visible meet change. The polling loop is cancelled in every case.
    /// </summary>
    public override void ViewModelDidDisappear()
    {
        Logger.ModuleWithIdCalled(MeetInformationViewModel.Id ?? string.Empty);
        Analytics.TrackEvent(nameof(LiveViewModel), new Dictionary<string, string> { { "Action", nameof(ViewModelDidDisappear) }, { "Id", MeetInformationViewModel.Id ?? string.Empty } });

        if (_raceStopWatchTimer != null)
        {
            RaceStartDateTimeNowTimeOfDayTicks = 0;
            _raceStopWatchTimer?.Dispose();

            if (PresentingLanes is { } && PresentingLanes.Any())
            {
                Parallel.ForEach(PresentingLanes.ToList(), lane =>
                {
                    lane.StopRace();
                });
            }

            IsLive = false;
        }

        // The loop checks the token between passes and its API calls use CancellationToken.None,
        // so a pass already under way finishes before the loop exits.
        LiveCancellationSource.Cancel();

        UiViewModelIsBussy = false;
        base.ViewModelDidDisappear();
    }

    /// <summary>
    /// Lanes bound to the view; replaced or updated on the main thread by OnLiveHeatUpdated and
    /// cleared by the reset paths.
    /// </summary>
    public PresentingLiveCollection PresentingLanes { get; } = new();
    /// <summary>
    /// Replaced on each start or restart; cancelling it ends the current StartTask loop.
    /// </summary>
    private CancellationTokenSource LiveCancellationSource { get; set; } = new();

    /// <summary>
    /// System.Threading.Timer callbacks arrive on thread pool threads.
    /// </summary>
    private void OnTimerTick(object state)
    {
        UiRaisePropertyChanged(nameof(StopWatchTimeText));
    }

    /// <summary>
    /// Both arguments are milliseconds since midnight; the second is the estimated server time. The
    /// start is placed on the local clock by subtracting the elapsed race time from local now.
    /// </summary>
    private void StartRunning(int startTimeTick, int timeAtServer)
    {
        Analytics.TrackEvent(nameof(LiveViewModel), new Dictionary<string, string>
        {
            {"Action", nameof(StartRunning)},
            {"Id", MeetInformationViewModel.Id ?? string.Empty},
            {"StartTimeTick", TimeSpan.FromMilliseconds(startTimeTick).ToString()},
            {"TimeAtServerTick", TimeSpan.FromMilliseconds(timeAtServer).ToString()}
        });
        // A start later than server time would give a negative elapsed time. Clamping makes
        // elapsed 0, so the race starts now.
        if (startTimeTick > timeAtServer)
        {
            Logger.LogError("Servertime less than start time");
            timeAtServer = startTimeTick;
        }

        Logger.ModuleWithIdCalled(MeetInformationViewModel.Id ?? string.Empty);
        Logger.LogDebug("[{ManagedThreadId}] {StartRunning} {startTimeTick} {timeAtServer}", Thread.CurrentThread.ManagedThreadId, nameof(StartRunning), startTimeTick, timeAtServer);

        // A negative start id does nothing; 0 stops the clock.
        if (startTimeTick > 0)
        {
            // Example: a start of 36,000,000 ms and a server time of 36,005,000 ms give 5000 ms
            // elapsed, or 50,000,000 ticks. The start is then local now minus 5 s. With zero
            // elapsed, the start is local now.
            var now = (timeAtServer - startTimeTick) * TimeSpan.TicksPerMillisecond > 0 ? DateTime.Now.TimeOfDay.Ticks - ((timeAtServer - startTimeTick) * TimeSpan.TicksPerMillisecond) : DateTime.Now.TimeOfDay.Ticks;
            // A clock already within 2 s of the new start is kept, so small drift between polls
            // does not restart every lane. StartTask calls StopRunning just before, so on that
            // path the clock is 0 and is always set.
            if (RaceStartDateTimeNowTimeOfDayTicks == 0 || RaceStartDateTimeNowTimeOfDayTicks < now - TimeSpan.FromSeconds(2).Ticks || RaceStartDateTimeNowTimeOfDayTicks > now + TimeSpan.FromSeconds(2).Ticks)
            {
                RaceStartDateTimeNowTimeOfDayTicks = now;

                if (RaceStartDateTimeNowTimeOfDayTicks > DateTime.Now.TimeOfDay.Ticks)
                {
                    Logger.LogError("[{ManagedThreadId}] LiveViewModel - StartRunning: Cannot start in the future", Thread.CurrentThread.ManagedThreadId);
                }

                // Lanes with a middle title are restarted at the new clock start; lanes without
                // one are stopped.
                foreach (var item in PresentingLanes.ToList())
                {
                    if (!string.IsNullOrEmpty(item.MiddleTitleText))
                    {
                        if (item.IsRunning)
                        {
                            item.StopRace();
                        }

                        Logger.LogInformation("{LaneIndicatorText} starting {AnimationNeedsToStart}", item.LaneIndicatorText, item.AnimationNeedsToStart);

                        if (item.RaceStartTimeTick != RaceStartDateTimeNowTimeOfDayTicks)
                        {
                            item.StartRace(RaceStartDateTimeNowTimeOfDayTicks);
                        }
                    }
                    else
                    {
                        if (item.IsRunning)
                        {
                            item.StopRace();
                        }
                    }
                }

                // While a race runs, the timer ticks every 100 ms.
                _raceStopWatchTimer?.Dispose();
                _raceStopWatchTimer = new Timer(OnTimerTick, null, 100, 100);
            }
        }
        else if (startTimeTick == 0)
        {
            StopRunning(nameof(StartRunning));
        }
    }
    /// <summary>
    /// Resets the clock to 0, stops every running lane in parallel and drops the timer back to 1 s
    /// ticks. The caller argument is used only for logging.
    /// </summary>
    private void StopRunning(string caller)
    {
        Analytics.TrackEvent(nameof(LiveViewModel), new Dictionary<string, string> { { "Action", nameof(StopRunning) }, { "Id", MeetInformationViewModel.Id ?? string.Empty } });
        Logger.ModuleWithIdCalled(MeetInformationViewModel.Id ?? string.Empty);
        Logger.LogDebug("[{ManagedThreadId}] {StopRunning} {caller}", Thread.CurrentThread.ManagedThreadId, nameof(StopRunning), caller);

        RaceStartDateTimeNowTimeOfDayTicks = 0;

        // Filtered to running lanes over a snapshot. The inner check skips any lane already
        // stopped by the time it is visited.
        _ = Parallel.ForEach(PresentingLanes.Where(x => x.IsRunning).ToList(), lane =>
         {
             if (lane.IsRunning)
             {
                 lane.StopRace();
             }
         });

        _raceStopWatchTimer?.Dispose();
        _raceStopWatchTimer = new Timer(OnTimerTick, null, 1000, 1000);
    }

    public event Action LiveRaceCollectionUpdated;

    /// <summary>
    /// Runs on each poll pass that sees a new update id. In live mode with a meet id, it subscribes
    /// to the live race collection and passes each result to OnLiveHeatUpdated. Outside live mode,
    /// only ViewModelLoadData fires.
    /// </summary>
    private void OnLiveRaceCollectionUpdated()
    {
        Logger.ModuleWithIdCalled(MeetInformationViewModel.Id ?? string.Empty);
        Logger.LogDebug("[{ManagedThreadId}] {nameof}", Thread.CurrentThread.ManagedThreadId, nameof(OnLiveRaceCollectionUpdated));

        ViewModelLoadData?.Invoke();

        if (IsLive && !string.IsNullOrEmpty(MeetInformationViewModel.Id))
        {
            _ = _liveRaceCollectionRestService.GetLiveRaceObservable(MeetInformationViewModel.Id, CancellationToken.None)
                .Subscribe(liveRaceCollection =>
                {
                    if (liveRaceCollection is not null)
                    {
                        Logger.LogInformation("[{ManagedThreadId}] {nameof}", Thread.CurrentThread.ManagedThreadId, nameof(_liveRaceCollectionRestService.GetLiveRaceObservable));
                        OnLiveHeatUpdated(liveRaceCollection);
                        LiveRaceCollectionUpdated?.Invoke();
                    }
                    else
                    {
                        Logger.LogError("liveRaceCollection returned null");
                    }
                    ViewModelDataLoaded?.Invoke();
                }
                , ex =>
                {
                    // Exceptions are matched by the exact runtime type name, so a subclass with
                    // its own name falls to the default case.
                    switch (ex.GetType().Name)
                    {
                        case nameof(ApiException):
                            if (((ApiException)ex).StatusCode == HttpStatusCode.NotFound)
                            {
                                Logger.LogInformation(ex.Message, ex);
                            }
                            else
                            {
                                Logger.InformationException(ex);
                            }
                            // An API error passes an empty set, which OnLiveHeatUpdated ignores,
                            // so the shown lanes stay as they were. Loading is still reported as
                            // done.
                            OnLiveHeatUpdated(new HashSet<RaceItem>());
                            ViewModelDataLoaded?.Invoke();
                            break;
                        case nameof(Polly.Timeout.TimeoutRejectedException):
                        case nameof(HttpRequestException):
                        case nameof(System.IO.IOException):
                        case nameof(System.Net.Sockets.SocketException):
                        case nameof(WebException):
                        case nameof(System.Text.Json.JsonException):
                            // Timeout, transport and JSON errors are only logged; no event is
                            // raised.
                            Logger.LogWarning(ex.Message, ex);
                            break;
                        case nameof(TaskCanceledException):
                        case nameof(OperationCanceledException):
                            Logger.LogInformation(ex.Message, ex);
                            break;
                        // Any other error is logged as critical and surfaced through
                        // NetworkException.
                        default:
                            Logger.CriticalException(ex, nameof(_liveRaceCollectionRestService.GetLiveRaceObservable));
                            NetworkException?.Invoke(ex);
                            break;
                    }
                    // Busy is cleared after every error; the success path does not touch it.
                    UiViewModelIsBussy = false;
                });
        }
    }

    /// <summary>
    /// A zero event or heat is ignored. Otherwise the clock stops if live, live mode ends so
    /// polling no longer fetches the live collection, and the chosen heat is fetched.
    /// </summary>
    public void SetLiveHeat(int eventNumber, int heatNumber)
    {
        Analytics.TrackEvent(nameof(LiveViewModel), new Dictionary<string, string> { { "Action", nameof(SetLiveHeat) }, { "Id", MeetInformationViewModel.Id ?? string.Empty }, { "EventNumber", eventNumber.ToString(CultureInfo.InvariantCulture) }, { "HeatNumber", heatNumber.ToString(CultureInfo.InvariantCulture) } });
        Logger.ModuleWithIdEventNumberHeatNumberCalled(MeetInformationViewModel.Id ?? string.Empty, eventNumber.ToString(CultureInfo.InvariantCulture), heatNumber.ToString(CultureInfo.InvariantCulture));
        if (eventNumber == 0 || heatNumber == 0)
        {
            return;
        }

        if (IsLive)
        {
            StopRunning(nameof(SetLiveHeat));
        }
        IsLive = false;

        GetLiveHeatRaceCollection(eventNumber, heatNumber);

    }

    /// <summary>
    /// Needs a meet id. Each non-null result goes to OnLiveHeatUpdated; errors are only reported to
    /// crash tracking.
    /// </summary>
    private void GetLiveHeatRaceCollection(int eventNumber, int heatNumber)
    {
        Logger.ModuleWithIdEventNumberHeatNumberCalled(MeetInformationViewModel.Id ?? string.Empty, eventNumber.ToString(CultureInfo.InvariantCulture), heatNumber.ToString(CultureInfo.InvariantCulture));
        if (string.IsNullOrEmpty(MeetInformationViewModel.Id))
        {
            return;
        }

        _ = _liveHeatRaceCollectionRestService.GetLiveHeatRaceCollectionObservable(MeetInformationViewModel.Id, eventNumber.ToString(CultureInfo.InvariantCulture), heatNumber.ToString(CultureInfo.InvariantCulture), CancellationToken.None)
            .Subscribe(liveRaceCollection =>
            {
                if (liveRaceCollection is not null)
                {
                    Logger.LogDebug("[{ManagedThreadId}] {nameof}", Thread.CurrentThread.ManagedThreadId, nameof(_liveRaceCollectionRestService.GetLiveRaceObservable));
                    OnLiveHeatUpdated(liveRaceCollection);
                }
            }, ex =>
            {
                Crashes.TrackError(ex);
            });
    }

    /// <summary>
    /// Applies a lane list to PresentingLanes on the main thread. Null or empty input returns at
    /// once and leaves the current lanes untouched.
    /// </summary>
    private void OnLiveHeatUpdated(IEnumerable<RaceItem> liveRaceCollection)
    {
        Logger.ModuleWithIdCalled(MeetInformationViewModel.Id ?? string.Empty);

        if (liveRaceCollection is null || !liveRaceCollection.Any())
        {
            return;
        }

        if (liveRaceCollection is null)
        {
            Logger.LogWarning("[{ManagedThreadId}] {nameof}: liveRaceCollection.Collection is null", Thread.CurrentThread.ManagedThreadId, nameof(OnLiveHeatUpdated));
            return;
        }

        // The title comes from the first item that has one, otherwise empty.
        PageTitleText = liveRaceCollection.Any(x => !string.IsNullOrEmpty(x.PageTitleText)) ? liveRaceCollection.FirstOrDefault(x => !string.IsNullOrEmpty(x.PageTitleText)).PageTitleText : string.Empty;

        // Lanes are copied in arrival order, or by descending lane number when reversed.
        var race = new List<RaceItem>();
        if (_raceOrderReverse)
        {
            foreach (var item in liveRaceCollection.OrderByDescending(x => x.Lane).ToList())
            {
                race.Add(item);
            }
        }
        else
        {
            foreach (var item in liveRaceCollection.ToList())
            {
                race.Add(item);
            }
        }

        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Updates in place only when the count and the first lane's event and heat match;
            // anything else rebuilds the whole collection. Lanes are paired by index, so the
            // incoming list must keep the order of the shown one.
            if (race.Count > 0 && PresentingLanes.Count == race.Count && PresentingLanes.Count > 0 && race[0].EventNumber == PresentingLanes[0].EventNumber && race[0].HeatNumber == PresentingLanes[0].HeatNumber)
            {
                Logger.LogInformation("[{ManagedThreadId}] {nameof}: Updating", Thread.CurrentThread.ManagedThreadId, nameof(OnLiveHeatUpdated));

                EventNumber = race[0].EventNumber;
                EventDescription = race[0].EventDescription;
                HeatNumber = race[0].HeatNumber;
                HeatEstimatedStartTime = race[0].EstimatedHeatStartTime;

                for (var i = 0; i < PresentingLanes.Count; i++)
                {
                    if (PresentingLanes[i].FinalTime != race[i].FinalTime || PresentingLanes[i].FinalTimeDescription != race[i].FinalTimeDescription)
                    {
                        // The lane shift and Update apply only to lanes whose final time or its
                        // description changed.
                        race[i].Lane = race[i].Lane + VmMeetEvents.MeetEvents.AdjustLaneNumbering;
                        PresentingLanes[i].Update(race[i], 1);
                        // A lane's running state follows the clock. It is started at the clock's
                        // start if it is stopped or started elsewhere, and stopped when the clock
                        // is not running.
                        if (IsRunning)
                        {
                            if (!PresentingLanes[i].IsRunning || PresentingLanes[i].RaceStartTimeTick != RaceStartDateTimeNowTimeOfDayTicks)
                            {
                                PresentingLanes[i].StartRace(RaceStartDateTimeNowTimeOfDayTicks);
                            }
                        }
                        else
                        {
                            if (!IsRunning && PresentingLanes[i].IsRunning)
                            {
                                PresentingLanes[i].StopRace();
                            }
                        }
                    }
                    // If a lane's final time is already past the elapsed clock time, the start is
                    // moved earlier by the gap, so the clock never trails a lane. Example: elapsed
                    // 30,000 ms and a max final time of 31,200 ms give -1,200 ms. The start moves
                    // 12,000,000 ticks earlier and elapsed then reads 31,200.
                    if (IsRunning)
                    {
                        if (PresentingLanes.Max(x => x.FinalTime) > RaceElapsedTimeTicks)
                        {
                            Logger.LogDebug("[{ManagedThreadId}] Max running time: {IntExtenstions} {LongExtensions} {RaceStartDateTimeNowTimeOfDayTicks} {nativeRunningTimeOfDay}", Thread.CurrentThread.ManagedThreadId, PresentingLanes.Max(x => x.FinalTime).TimeStampToString(), RaceElapsedTimeTicks.TimeStampToString(), RaceStartDateTimeNowTimeOfDayTicks, RaceStartDateTimeNowTimeOfDayTicks + ((RaceElapsedTimeTicks - PresentingLanes.Max(x => x.FinalTime)) * TimeSpan.TicksPerMillisecond));
                            RaceStartDateTimeNowTimeOfDayTicks += (RaceElapsedTimeTicks - PresentingLanes.Max(x => x.FinalTime)) * TimeSpan.TicksPerMillisecond;
                            PresentingLanes[i].StartRace(RaceStartDateTimeNowTimeOfDayTicks);
                        }
                    }
                }
                // A running clock with no lane running is stopped as well.
                if (IsRunning && !PresentingLanes.Any(x => x.IsRunning))
                {
                    StopRunning(nameof(OnLiveHeatUpdated));
                }
            }
            else
            {
                Logger.LogInformation("[{ManagedThreadId}] {nameof}: Clearing", Thread.CurrentThread.ManagedThreadId, nameof(OnLiveHeatUpdated));
                // Built separately and swapped in with a single ReplaceRange.
                var presentingLanes = new PresentingLiveCollection();
                if (race.Count > 0)
                {
                    EventNumber = race[0].EventNumber;
                    EventDescription = race[0].EventDescription;
                    HeatNumber = race[0].HeatNumber;
                    HeatEstimatedStartTime = race[0].EstimatedHeatStartTime;

                    foreach (var raceItem in race.ToList())
                    {
                        // Lane shift and plate count fall back to 0 and 1 when meet events are not
                        // loaded.
                        raceItem.Lane += VmMeetEvents?.MeetEvents?.AdjustLaneNumbering ?? 0;
                        // PressurePlateDistance uses integer division: 50 when PoolSize is 3,
                        // otherwise 100, over the plate count. Example: 2 plates with PoolSize 3
                        // give 25; 3 plates otherwise give 33.
                        var updatedPresentingLane = new PresentingLaneItem(raceItem, 1)
                        {
                            PressurePlates = VmMeetEvents?.MeetEvents?.PressurePlates ?? 1,
                            PressurePlateDistance = MeetInformationViewModel.PoolSize == 3 ? 50 / (VmMeetEvents?.MeetEvents?.PressurePlates ?? 1) : 100 / (VmMeetEvents?.MeetEvents?.PressurePlates ?? 1),
                            ShowEstimatedFinalTime = ShowEstimatedTime
                        };
                        // A new lane joins a running clock unless it already runs from that start
                        // or later. The continue only skips the shared Add below.
                        if (IsRunning)
                        {
                            if (!updatedPresentingLane.IsRunning || updatedPresentingLane.RaceStartTimeTick < RaceStartDateTimeNowTimeOfDayTicks)
                            {
                                updatedPresentingLane.StartRace(RaceStartDateTimeNowTimeOfDayTicks);
                                presentingLanes.Add(updatedPresentingLane);
                                continue;
                            }
                        }
                        else
                        {
                            if (!IsRunning && updatedPresentingLane.IsRunning)
                            {
                                updatedPresentingLane.StopRace();
                            }
                        }
                        presentingLanes.Add(updatedPresentingLane);
                    }
                }
                PresentingLanes.ReplaceRange(presentingLanes);
            }
        });
    }

    /// <summary>
    /// Pushes ShowEstimatedTime to lanes with a middle title and stamps every lane's LastUpdated
    /// with local now.
    /// </summary>
    public void UpdateAllLanes()
    {
        Logger.ModuleWithIdCalled(MeetInformationViewModel.Id ?? string.Empty);
        foreach (var item in PresentingLanes.ToList())
        {
            if (!string.IsNullOrEmpty(item.MiddleTitleText))
            {
                item.ShowEstimatedFinalTime = ShowEstimatedTime;
            }

            item.LastUpdated = DateTime.Now;
        }
    }

    /// <summary>
    /// Flips the order, stops and clears all lanes, then refetches on a background thread so the
    /// rebuild branch lays the lanes out in the new order. The refetch loads data only in live
    /// mode. Returns the new reverse flag.
    /// </summary>
    public bool ToggleRaceOrder()
    {
        Analytics.TrackEvent(nameof(LiveViewModel), new Dictionary<string, string> { { "Action", nameof(ToggleRaceOrder) }, { "Id", MeetInformationViewModel.Id ?? string.Empty } });
        Logger.ModuleWithIdCalled(MeetInformationViewModel.Id ?? string.Empty);

        _raceOrderReverse = !_raceOrderReverse;

        _ = Parallel.ForEach(PresentingLanes.ToList(), lane =>
         {
             lane.StopRace();
         });
        // Removing from the end keeps the remaining indices valid.
        for (var i = PresentingLanes.Count; i > 0; i--)
        {
            PresentingLanes.RemoveAt(i - 1);
        }

        _ = Task.Run(() => OnLiveRaceCollectionUpdated());
        return _raceOrderReverse;
    }

    /// <summary>
    /// Clears the lanes, then runs the disappear and appear steps, which cancel the loop, stop the
    /// clock and start a new loop in live mode. All of this runs synchronously and a completed task
    /// is returned.
    /// </summary>
    internal override Task ExecuteRefreshAsyncCommand()
    {
        Analytics.TrackEvent(nameof(LiveViewModel), new Dictionary<string, string> { { "Action", nameof(ExecuteRefreshAsyncCommand) }, { "Id", MeetInformationViewModel.Id ?? string.Empty } });
        Logger.ModuleCalled();

        _ = Parallel.ForEach(PresentingLanes.ToList(), lane =>
         {
             lane.StopRace();
         });
        for (var i = PresentingLanes.Count; i > 0; i--)
        {
            PresentingLanes.RemoveAt(i - 1);
        }

        // ViewModelDidDisappear clears busy itself, so the flag is true only until that call.
        UiViewModelIsBussy = true;

        ViewModelDidDisappear();
        ViewModelDidAppear();

        UiViewModelIsBussy = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Created once, on first access.
    /// </summary>
    private Command _moveToNextHeatCommand;
    public Command MoveToNextHeatCommand
    {
        get => _moveToNextHeatCommand ??= new Command(() =>
        {
            Logger.ModuleWithIdCalled(MeetInformationViewModel.Id ?? string.Empty);
            // Ignored before any heat is known or while busy; CanExecute also blocks it while
            // busy.
            if (EventNumber != 0 && HeatNumber != 0 && !UiViewModelIsBussy)
            {
                if (IsLive)
                {
                    StopRunning(nameof(MoveToNextHeatCommand));
                }
                IsLive = false;

                MainThread.BeginInvokeOnMainThread(MoveToNextHeatCommand.RaiseCanExecuteChanged);
                // The next heat comes from the meet events list. A null result or an event number
                // of 0 leaves the current heat shown.
                var heat = VmMeetEvents.GetNextMeetEventHeat(EventNumber, HeatNumber);
                Logger.LogDebug("[{ManagedThreadId}] {nameof}: {MeetEventItemEventNumber} {P1}", Thread.CurrentThread.ManagedThreadId, nameof(MoveToNextHeatCommand), heat?.MeetEventItem?.EventNumber, heat?.Heat);
                if (heat?.MeetEventItem?.EventNumber > 0)
                {
                    GetLiveHeatRaceCollection((int)heat.MeetEventItem.EventNumber, heat.Heat);
                }
                MainThread.BeginInvokeOnMainThread(MoveToNextHeatCommand.RaiseCanExecuteChanged);
            }
        }, () => !UiViewModelIsBussy);
    }

    /// <summary>
    /// Same steps as MoveToNextHeatCommand, using the previous heat.
    /// </summary>
    private Command _moveToPreviousHeatCommand;
    public Command MoveToPreviousHeatCommand
    {
        get => _moveToPreviousHeatCommand ??= new Command(() =>
        {
            Logger.ModuleWithIdCalled(MeetInformationViewModel.Id ?? string.Empty);
            if (EventNumber != 0 && HeatNumber != 0 && !UiViewModelIsBussy)
            {
                if (IsLive)
                {
                    StopRunning(nameof(MoveToPreviousHeatCommand));
                }
                IsLive = false;

                MainThread.BeginInvokeOnMainThread(MoveToPreviousHeatCommand.RaiseCanExecuteChanged);
                var heat = VmMeetEvents.GetPreviousMeetEventHeat(EventNumber, HeatNumber);
                Logger.LogDebug("[{ManagedThreadId}] {nameof}: {MeetEventItemEventNumber} {P1}", Thread.CurrentThread.ManagedThreadId, nameof(MoveToPreviousHeatCommand), heat?.MeetEventItem?.EventNumber, heat?.Heat);
                if (heat?.MeetEventItem?.EventNumber > 0)
                {
                    GetLiveHeatRaceCollection((int)heat.MeetEventItem.EventNumber, heat.Heat);
                }
                MainThread.BeginInvokeOnMainThread(MoveToPreviousHeatCommand.RaiseCanExecuteChanged);
            }

        }, () => !UiViewModelIsBussy);
    }

    #region run task
    /// <summary>
    /// Starts one polling loop. The prev values are captured per call, so each new loop begins at 0
    /// and treats its first start id and update id as new.
    /// </summary>
    private void StartTask(CancellationToken cancellationToken)
    {
        var prevUpdateId = 0;
        var prevStartId = 0;
        var prevMaxFinalTime = 0;
        var retryCount = 0;

        _ = Task.Run(async () =>
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    var stopwatch = Stopwatch.StartNew();
                    var updateId = await ApiSwimLaneLiveFunction.GetLiveUpdateId(MeetInformationViewModel.Id, CancellationToken.None).ConfigureAwait(false);
                    Logger.LogInformation("UpdateId: {updateId} {prevUpdateId} {timeIsSet}", updateId, prevUpdateId, _timeIsSet);
                    // Nothing is fetched until the server time offset is known, because
                    // StartRunning needs it to place the clock.
                    if (_timeIsSet && updateId != prevUpdateId)
                    {
                        var startId = await ApiSwimLaneLiveFunction.GetLiveStartId(MeetInformationViewModel.Id, CancellationToken.None).ConfigureAwait(false);
                        Logger.LogInformation("StartId: {startId}", startId);
                        // A lower start id stops the clock only while live. A higher one restarts
                        // it from the new start. Then a start id of 0 reports no race running and
                        // a higher one a race running.
                        if (startId != prevStartId)
                        {
                            if (prevStartId > startId)
                            {
                                if (IsLive)
                                {
                                    StopRunning(nameof(StartTask));
                                }
                            }
                            else if (prevStartId < startId)
                            {
                                StopRunning(nameof(StartTask));
                                // Estimated server time of day in milliseconds: CET now plus the
                                // hourly offset.
                                StartRunning(startId, (int)(TimeZoneExtensions.CetNow(DateTime.UtcNow).TimeOfDay.TotalMilliseconds + _ltmServerTimeDelta));
                            }

                            if (startId == 0)
                            {
                                LiveRaceIsNotRunning?.Invoke();
                            }
                            else if (startId > 0)
                            {
                                LiveRaceIsRunning?.Invoke();
                            }

                            prevStartId = startId;
                        }

                        // Runs for every new update id, whether or not the start id changed.
                        OnLiveRaceCollectionUpdated();
                    }

                    // Lanes are updated through a subscription and a main-thread post, so this may
                    // still be the value from before the fetch above.
                    var maxFinalTime = PresentingLanes.Any() ? PresentingLanes.Max(x => x.FinalTime) : 0;
                    stopwatch.Stop();
                    // The update id is committed only when the max final time moved or after three
                    // quick retries. Until then prevUpdateId stays old, so the next pass fetches
                    // again after a wait equal to the last pass's duration. Trace: retryCount goes
                    // 1, 2, 3 on unchanged passes, and the fourth pass commits and resets it.
                    if (maxFinalTime != prevMaxFinalTime || retryCount > 2)
                    {
                        retryCount = 0;
                        prevUpdateId = updateId;
                        prevMaxFinalTime = maxFinalTime;
                        // After a commit, the wait is 2 s plus the time the pass took.
                        await Task.Delay(TimeSpan.FromSeconds(2) + stopwatch.Elapsed).ConfigureAwait(false);
                    }
                    else
                    {
                        await Task.Delay(stopwatch.Elapsed).ConfigureAwait(false);
                        retryCount++;
                    }
                }
                catch (Exception ex)
                {
                    switch (ex.GetType().Name)
                    {
                        case nameof(ApiException):
                            if (((ApiException)ex).StatusCode == HttpStatusCode.NotFound)
                            {
                                Logger.LogInformation(ex.Message, ex);
                            }
                            else
                            {
                                Logger.InformationException(ex);
                            }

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
                            Logger.CriticalException(ex);
                            NetworkException?.Invoke(ex);
                            break;
                    }

                    // Any failure stops the race clock; the loop then waits 2 s before the next poll
                    // until cancelled.
                    StopRunning(nameof(StartTask));
                    await Task.Delay(TimeSpan.FromSeconds(2)).ConfigureAwait(false);
                }
            }
        }, cancellationToken);
    }

    #endregion
    #endregion

    #region IDisposable Support

    /// <summary>
    /// The managed timer and the hourly server time subscription are released, only when disposing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Cancelling this token ends the hourly server time subscription.
            _serverTimeDeltaSubscription.Cancel();
            _raceStopWatchTimer?.Dispose();
            // Set to null, so later ?.Dispose calls do nothing.
            _raceStopWatchTimer = null;
        }
    }

    /// <summary>
    /// The finalizer passes false, which releases nothing.
    /// </summary>
    ~LiveViewModel()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
