/*
 * Live heat view model. It holds the event and heat being shown, stopwatch state and a lane
 * collection, and it has commands to step between heats. Besides the usual load and
 * network-exception events, it raises events when the live race starts or stops running.
 */
using System;
using MvvmHelpers;
using MvvmHelpers.Commands;
using MvvmHelpers.Interfaces;

namespace LivetimingHub.ViewModels
{
    public interface ILiveViewModel : IBaseViewModel
    {
        string PageTitleText { get; set; }

        bool ShowEstimatedTime { get; set; }

        /// <summary>
        /// Times are kept as long tick counts; RaceElapsedTimeTicks and IsRunning are read-only.
        /// </summary>
        long RaceStartDateTimeNowTimeOfDayTicks { get; set; }

        int EventNumber { get; set; }

        string EventDescription { get; set; }

        int HeatNumber { get; set; }

        int HeatEstimatedStartTime { get; set; }

        bool IsRunning { get; }

        long RaceElapsedTimeTicks { get; }

        string StopWatchTimeText { get; }

        PresentingLiveCollection PresentingLanes { get; }

        bool IsLive { get; set; }

        Command MoveToNextHeatCommand { get; }

        Command MoveToPreviousHeatCommand { get; }

        event Action<Exception> NetworkException;

        event Action ViewModelLoadData;

        event Action ViewModelDataLoaded;

        event Action LiveRaceIsNotRunning;

        event Action LiveRaceIsRunning;

        void SetLiveHeat(int eventNumber, int heatNumber);

        bool ToggleRaceOrder();

        void UpdateAllLanes();
    }
}
