/*
 * Swimmer races view model. It holds a sort order and the current event number, source lists of
 * swimmers and swim clubs, and grouped and flat race collections. It also has sort commands, many
 * UI-bound counters, title strings and visibility flags, and load and network-exception events.
 * AddSortingData takes a MeetEvents model.
 */
using System;
using System.Collections.Generic;
using LivetimingHub.Models;
using MvvmHelpers;
using MvvmHelpers.Commands;
using MvvmHelpers.Interfaces;

namespace LivetimingHub.ViewModels
{
    public interface ISwimmerRacesViewModel : IBaseViewModel
    {
        SortType SortOrder { get; set; }

        long CurrentEventNumber { get; set; }

        #region Data source

        List<SwimmerItem> Swimmers { get; }

        List<SwimClubItem> SwimClubs { get; }

        PresentingCollection Presenting { get; }

        UiObservableRangeCollection<ObservableObject> PresentingFlatCollection { get; }

        #endregion Data source

        #region Comands

        /// <summary>
        /// Each sort option exists twice, once as a synchronous Command and once as an
        /// IAsyncCommand, so either can be bound.
        /// </summary>
        Command SortByAutoCommand { get; }

        Command SortByHeatCommand { get; }

        Command SortByRaceCommand { get; }

        Command SortByClassCommand { get; }

        IAsyncCommand SortByAutoAsyncCommand { get; }

        IAsyncCommand SortByHeatAsyncCommand { get; }

        IAsyncCommand SortByClassAsyncCommand { get; }

        IAsyncCommand SortByRaceAsyncCommand { get; }

        #endregion Comands

        //Ui Variables for Swimmer Races
        int UiPresentingStatsUp { get; set; }

        /// <summary>
        /// The counters come in three groups: stats and ranked are each split into up, flat and
        /// down, and awards are split into gold, silver, bronze and top.
        /// </summary>
        int UiPresentingStatsFlat { get; set; }

        int UiPresentingStatsDown { get; set; }

        int UiPresentingRankedUp { get; set; }

        int UiPresentingRankedFlat { get; set; }

        int UiPresentingRankedDown { get; set; }

        int UiPresentingAwardsGold { get; set; }

        int UiPresentingAwardsSilver { get; set; }

        int UiPresentingAwardsBronze { get; set; }

        int UiPresentingAwardsTop { get; set; }

        string UiTitle { get; set; }

        string UiSubTitle { get; set; }

        /// <summary>
        /// Each counter has a matching bool visibility property, and the title and subtitle strings
        /// have their own visibility flags as well.
        /// </summary>
        bool UiPresentingVisibleStatsUp { get; set; }

        bool UiPresentingVisibleStatsFlat { get; set; }

        bool UiPresentingVisibleStatsDown { get; set; }

        bool UiPresentingVisibleRankedUp { get; set; }

        bool UiPresentingVisibleRankedFlat { get; set; }

        bool UiPresentingVisibleRankedDown { get; set; }

        bool UiPresentingVisibleAwardsGold { get; set; }

        bool UiPresentingVisibleAwardsSilver { get; set; }

        bool UiPresentingVisibleAwardsBronze { get; set; }

        bool UiPresentingVisibleAwardsTop { get; set; }

        bool UiTitleVisible { get; set; }

        bool UiSubTitleVisible { get; set; }

        event Action<Exception> NetworkException;

        event Action ViewModelLoadData;

        event Action ViewModelDataLoaded;

        void AddSortingData(MeetEvents meetEvents);
    }
}
