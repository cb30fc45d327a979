/*
 * Contract for refreshing a live collection from a list of RaceItem.
 */
using LivetimingHub.Models;
using System.Collections.Generic;

namespace LivetimingHub.ViewModels
{
    public interface IPresentingLiveCollection
    {
        void Update(List<RaceItem> raceList);
    }
}
