/*
 * Exposes the race items of one heat of one event in a meet as an observable; event and heat
 * numbers are strings, and clearCache defaults to false.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using LivetimingHub.Models;
using LivetimingHub.ViewModels;

namespace LivetimingHub.Services
{
    public interface ILiveHeatRaceCollectionRestService
    {
        IObservable<IEnumerable<RaceItem>> GetLiveHeatRaceCollectionObservable(string id, string eventNumber, string heatNumber, CancellationToken cancellationToken, bool clearCache = false);
    }
}
