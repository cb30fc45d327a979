/*
 * Supplies race lists as observables over Akavache local-machine entries, in three ways.
 * GetEventRacesObservable returns all races of an event. GetSwimmerRacesObservable returns races
 * filtered by swim clubs or swimmers from the blob API. GetSwimmersRacesObservable uses the same
 * filter through the function API. Each method emits a cached copy first, if there is one, then
 * fetches when CacheEvaluator.NeedsUpdate approves. The two filtered methods build identical cache
 * keys from identical arguments, so they read and overwrite each other's entries.
 */
using Akavache;
using LivetimingHub.Helpers;
using LivetimingHub.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using LoggerExtensions = LivetimingHub.Helpers.LoggerExtensions;

namespace LivetimingHub.Services
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class RacesRestService : IRacesRestService
    {
        private ILogger Logger { get; }

        private IApiSwimLaneLiveBlob ApiSwimLaneLiveBlob { get; }
        /// <summary>
        /// Only GetSwimmersRacesObservable uses the function API. The other two methods use the
        /// blob API.
        /// </summary>
        private IApiSwimLaneLiveFunction ApiSwimLaneLiveFunction { get; }

        public RacesRestService(
            ILogger<RacesRestService> logger,
            IApiSwimLaneLiveFunction apiSwimLaneLiveFunction,
            IApiSwimLaneLiveBlob apiSwimLaneLiveBlob)
        {
            Logger = logger;
            Logger.ClassInitialized(nameof(RacesRestService));

            ApiSwimLaneLiveBlob = apiSwimLaneLiveBlob ?? throw new ArgumentNullException(nameof(apiSwimLaneLiveBlob));
            ApiSwimLaneLiveFunction = apiSwimLaneLiveFunction ?? throw new ArgumentNullException(nameof(apiSwimLaneLiveFunction));
        }

        /// <summary>
        /// Key example: id "12" and event "3" give "/api/Race/12/3". The race timeout setting
        /// governs refreshes of this entry.
        /// </summary>
        public IObservable<IEnumerable<RaceItem>> GetEventRacesObservable(string id, string eventNumber, CancellationToken cancellationToken, bool clearCache = false)
        {
            Logger.ModuleWithIdCalled(id);

            return BlobCache.LocalMachine.GetAndFetchLatest("/api/Race/" + id + "/" + eventNumber,
                                                          () => ApiSwimLaneLiveBlob.GetEventRaces(id, eventNumber, cancellationToken),
                                                          offset => CacheEvaluator.NeedsUpdate(Logger,
                                                                                                  nameof(GetEventRacesObservable),
                                                                                                  id,
                                                                                                  offset,
                                                                                                  LTMSettings.NetworkCacheTimeoutInSecondsRace,
                                                                                                  clearCache));
        }

        /// <summary>
        /// Filters one event's races by swim clubs or swimmers, fetching from the blob API. The
        /// swimmer timeout setting governs refreshes.
        /// </summary>
        public IObservable<IEnumerable<RaceItem>> GetSwimmerRacesObservable(string id,
                                                                               string eventNumber,
                                                                               string swimClubs,
                                                                               string swimmers, CancellationToken cancellationToken, bool clearCache = false)
        {
            // Logging happens before the empty-club default is applied, and it shows swimmers when
            // given, otherwise the raw swimClubs value.
            Logger.ModuleWithIdEventNumberSwimmerSwimClubCalled(id, eventNumber, (string.IsNullOrEmpty(swimmers) ? swimClubs : swimmers));
            if (string.IsNullOrEmpty(swimClubs))
            {
                // An empty or null club filter becomes "0", so the key segment and the API
                // argument always carry a value.
                swimClubs = "0";
            }

            // Each filter segment gets a leading "0". Example: id "12", event "3", swimClubs ""
            // and swimmers "45" give "/api/Race/12/3/00/045". The API receives swimmers before
            // swimClubs, the reverse of this method's parameter order.
            return BlobCache.LocalMachine.GetAndFetchLatest("/api/Race/" + id + "/" + eventNumber + "/0" + swimClubs + "/0" + swimmers,
                                                          () => ApiSwimLaneLiveBlob.GetSwimmerRaces(id, eventNumber, swimmers, swimClubs, cancellationToken),
                                                          offset => CacheEvaluator.NeedsUpdate(Logger,
                                                                                                  nameof(GetSwimmerRacesObservable),
                                                                                                  id,
                                                                                                  offset,
                                                                                                  LTMSettings.NetworkCacheTimeoutInSecondsSwimmer,
                                                                                                  clearCache));
        }

        /// <summary>
        /// Same key, filter default and log as GetSwimmerRacesObservable, but the data comes from
        /// the function API.
        /// </summary>
        public IObservable<IEnumerable<RaceItem>> GetSwimmersRacesObservable(string id, string eventNumber, string swimClubs, string swimmers, CancellationToken cancellationToken, bool clearCache = false)
        {
            Logger.ModuleWithIdEventNumberSwimmerSwimClubCalled(id, eventNumber, (string.IsNullOrEmpty(swimmers) ? swimClubs : swimmers));
            if (string.IsNullOrEmpty(swimClubs))
            {
                swimClubs = "0";
            }

            // Because the key matches the blob-based method for the same arguments, a result
            // fetched here replaces the one cached by GetSwimmerRacesObservable, and vice versa.
            // The name passed to CacheEvaluator is GetSwimmerRacesObservable, not this method's
            // name.
            return BlobCache.LocalMachine.GetAndFetchLatest("/api/Race/" + id + "/" + eventNumber + "/0" + swimClubs + "/0" + swimmers,
                                                          () => ApiSwimLaneLiveFunction.GetSwimmerRaces(id, eventNumber, swimmers, swimClubs, cancellationToken),
                                                          offset => CacheEvaluator.NeedsUpdate(Logger,
                                                                                                  nameof(GetSwimmerRacesObservable),
                                                                                                  id,
                                                                                                  offset,
                                                                                                  LTMSettings.NetworkCacheTimeoutInSecondsSwimmer,
                                                                                                  clearCache));
        }
    }
}
