/*
 * Exposes a meet's live race items as an observable; unlike the other services, it takes no
 * clearCache flag.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using LivetimingHub.Models;

namespace LivetimingHub.Services
{
    public interface ILiveRaceCollectionRestService
    {
        IObservable<IEnumerable<RaceItem>> GetLiveRaceObservable(string id, CancellationToken cancellationToken);
    }
}
