using System.Collections.Generic;
using System.Linq;
using LivetimingHub.Models;
using MvvmHelpers;

namespace LivetimingHub.ViewModels
{
    /// <summary>
    /// The lanes of the live heat.
    /// </summary>
    public class PresentingLiveCollection : UiObservableRangeCollection<PresentingLaneItem>, IPresentingLiveCollection
    {
        /// <summary>
        /// Updates the lanes in place when the fresh list is the same heat with as many lanes; otherwise
        /// replaces them.
        /// </summary>
        public void Update(List<RaceItem> raceList)
        {
            if (raceList.Count > 0 && Count == raceList.Count && this[0].EventNumber == raceList[0].EventNumber && this[0].HeatNumber == raceList[0].HeatNumber)
            {
                for (var i = 0; i < Count; i++)
                    this[i].Update(raceList[i], 1);
            }
            else
            {
                ReplaceRange(raceList.Select(x => new PresentingLaneItem(x, 1)).ToList());
            }
        }
    }
}
