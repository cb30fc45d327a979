/*
 * Meet schedule view model: a bindable collection of schedule items, plus load, loaded and
 * network-exception events.
 */
using System;
using LivetimingHub.Models;
using MvvmHelpers;

namespace LivetimingHub.ViewModels
{
    public interface IMeetScheduleViewModel : IBaseViewModel
    {
        UiObservableRangeCollection<MeetScheduleItem> MeetSchedule { get; }

        event Action<Exception> NetworkException;

        event Action ViewModelLoadData;

        event Action ViewModelDataLoaded;
    }
}
