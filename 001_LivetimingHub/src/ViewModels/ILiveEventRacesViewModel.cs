/*
 * Live event race list view model with a sort order, a grouped collection, two commands that take
 * arrays of ints, and load, loaded and network-exception events.
 */
using System;
using MvvmHelpers;
using MvvmHelpers.Commands;
using MvvmHelpers.Interfaces;

namespace LivetimingHub.ViewModels
{
    public interface ILiveEventRacesViewModel : IBaseViewModel
    {
        SortType SortOrder { get; set; }

        PresentingLiveEventCollection Presenting { get; }

        Command<int[]> NeedsUpdate { get; }

        Command<int[]> UpdateHeatCommand { get; }
        event Action<Exception> NetworkException;

        event Action ViewModelLoadData;

        event Action ViewModelDataLoaded;
    }
}
