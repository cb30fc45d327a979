/*
 * Swimmer picking view model. It holds a search text, filtered and favorite swimmer collections,
 * selected and sectioned lists, and swim clubs. Its commands take either a SwimmerItem or a bool,
 * and it raises load, loaded and network-exception events.
 */
using System;
using System.Collections.Generic;
using LivetimingHub.Models;
using MvvmHelpers;
using MvvmHelpers.Commands;
using MvvmHelpers.Interfaces;

namespace LivetimingHub.ViewModels
{
    public interface ISwimmersViewModel : IBaseViewModel
    {
        string SearchText { get; set; }

        /// <summary>
        /// Both select-all checkbox properties are read-only; SearchText is the only settable
        /// property here.
        /// </summary>
        bool CheckBoxAllItemsStatus { get; }

        bool CheckBoxAllItemsEnabled { get; }

        UiObservableRangeCollection<SwimmerItem> FilteredSwimmers { get; }

        UiObservableRangeCollection<SwimmerItem> FavoriteSwimmers { get; }

        List<SwimmerItem> SelectedSwimmers { get; }

        List<SectionedSwimmerItem> SectionedSwimmers { get; }

        UiObservableRangeCollection<SwimClubItem> SwimClubs { get; }

        IAsyncCommand<SwimmerItem> ToggleFavoriteSwimmerAsyncCommand { get; }

        IAsyncCommand<SwimmerItem> ToggleFavoriteSwimClubAsyncCommand { get; }

        /// <summary>
        /// The list-wide command comes in both an async and a synchronous version, and each takes a
        /// bool.
        /// </summary>
        IAsyncCommand<bool> ToggleCheckedSwimmerListAsyncCommand { get; }

        Command<bool> ToggleCheckedSwimmerListCommand { get; }

        IAsyncCommand<SwimmerItem> ToggleCheckedSwimmerAsyncCommand { get; }

        event Action<Exception> NetworkException;

        event Action ViewModelLoadData;

        event Action ViewModelDataLoaded;
    }
}
