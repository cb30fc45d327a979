/*
 * Observable race item lists, either for a whole event or filtered by swim clubs and swimmers;
 * clearCache defaults to false on each.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading;
using LivetimingHub.Models;

namespace LivetimingHub.Services
{
    public interface IRacesRestService
    {
        IObservable<IEnumerable<RaceItem>> GetEventRacesObservable(string id, string eventNumber, CancellationToken cancellationToken, bool clearCache = false);

        /// <summary>
        /// Both filtered methods share one signature and take swimClubs before swimmers, the
        /// reverse of the parameter order in the Refit methods.
        /// </summary>
        IObservable<IEnumerable<RaceItem>> GetSwimmerRacesObservable(string id, string eventNumber, string swimClubs, string swimmers, CancellationToken cancellationToken, bool clearCache = false);

        IObservable<IEnumerable<RaceItem>> GetSwimmersRacesObservable(string id, string eventNumber, string swimClubs, string swimmers, CancellationToken cancellationToken, bool clearCache = false);
    }
}
