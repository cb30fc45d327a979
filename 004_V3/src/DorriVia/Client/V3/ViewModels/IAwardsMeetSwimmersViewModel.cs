/*
 * Contract a view binds to for a meet's award swimmers: two swimmer lists, search text, filter
 * toggles for category, medal and stroke, and events raised around loading. LoadDataAsync returns
 * void, so its outcome can only be observed through the events or the list properties.
 */
using System.Collections.Generic;
using System.Reactive.Subjects;
using System;
using System.Reactive.Linq;

namespace DorriVia.Client.V3.ViewModels
{
    public interface IAwardsMeetSwimmersViewModel
    {
        IEnumerable<SwimmerAwardsModel> TopSwimmers { get; }
        IEnumerable<SwimmerAwardsModel> BestPerformanceTopSwimmers { get; }
        string SearchText { get; set; }
        
        void ToggleCategory(bool addIfNotExists, string category);
        void ToggleMedal(bool addIfNotExists, string medal);
        void ToggleStroke(bool addIfNotExists, string stroke);

        event Action<Exception> NetworkException;
        event Action ViewModelLoadData;
        event Action ViewModelDataLoaded;

        /// <summary>
        /// Each flag reports whether one category code is currently selected.
        /// </summary>
        bool CategoryNMSelected { get; }
        bool CategoryJRSelected { get; }
        bool CategoryUMSelected { get; }
        bool CategoryAMOSelected { get; }
        bool CategoryLAMOSelected { get; }

        void LoadDataAsync(string id);
    }
}
