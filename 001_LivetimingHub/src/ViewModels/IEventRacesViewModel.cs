/*
 * Race list view model for an event. It holds a sort order, a race id, a grouped collection and a
 * flat collection of ObservableObject items for binding. It also offers four async sort commands
 * and load, loaded and network-exception events.
 */
using System;
using MvvmHelpers;
using MvvmHelpers.Interfaces;

namespace LivetimingHub.ViewModels
{
    public interface IEventRacesViewModel : IBaseViewModel
    {
        SortType SortOrder { get; set; }

        long RaceId { get; set; }

        PresentingCollection Presenting { get; }

        UiObservableRangeCollection<ObservableObject> PresentingFlatCollection { get; }

        IAsyncCommand SortByAutoAsyncCommand { get; }

        IAsyncCommand SortByHeatAsyncCommand { get; }

        IAsyncCommand SortByClassAsyncCommand { get; }

        IAsyncCommand SortByRaceAsyncCommand { get; }

        event Action<Exception> NetworkException;

        event Action ViewModelLoadData;

        event Action ViewModelDataLoaded;
    }
}
