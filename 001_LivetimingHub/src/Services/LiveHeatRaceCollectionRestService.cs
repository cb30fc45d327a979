/*
 * Provides the races of a single heat as an observable over an Akavache local-machine entry keyed
 * by id, event number and heat number. Unlike the blob-backed services, it fetches from the
 * function API. It passes -1 instead of a configured timeout to CacheEvaluator. It also stores
 * each fetched result with an absolute expiration that is already in the past when the value is
 * written.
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
    public class LiveHeatRaceCollectionRestService : ILiveHeatRaceCollectionRestService
    {
        private ILogger Logger { get; }

        private IApiSwimLaneLiveFunction ApiSwimLaneLiveFunction { get; }

        public LiveHeatRaceCollectionRestService(
            ILogger<LiveHeatRaceCollectionRestService> logger,
            IApiSwimLaneLiveFunction apiSwimLaneLiveFunction)
        {
            Logger = logger;
            Logger.ClassInitialized(nameof(LiveHeatRaceCollectionRestService));
            ApiSwimLaneLiveFunction = apiSwimLaneLiveFunction ?? throw new ArgumentNullException(nameof(apiSwimLaneLiveFunction));
        }

        /// <summary>
        /// Unlike the other services, the id must be non-empty. The event and heat numbers are not
        /// validated.
        /// </summary>
        public IObservable<IEnumerable<RaceItem>> GetLiveHeatRaceCollectionObservable(string id, string eventNumber, string heatNumber, CancellationToken cancellationToken, bool clearCache = false)
        {
            Logger.ModuleWithIdEventNumberHeatNumberCalled(id, eventNumber, heatNumber);
            // The check runs after logging, so a rejected call still leaves a log entry. An empty
            // id throws ArgumentNullException, just as null does.
            if(string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }
            // Example: id "7", event "3" and heat "2" give the key
            // "/api/LiveHeatRaceCollection/7/3/2". A null event or heat number concatenates as an
            // empty segment, as in "/api/LiveHeatRaceCollection/7//2". The final argument, one
            // second after the Unix epoch, is the stored entry's absolute expiration.
            return BlobCache.LocalMachine.GetAndFetchLatest("/api/LiveHeatRaceCollection/" + id + "/" + eventNumber + "/" + heatNumber,
                                                          () => ApiSwimLaneLiveFunction.GetLiveHeatRaceCollection(id, eventNumber, heatNumber, cancellationToken),
                                                          offset => CacheEvaluator.NeedsUpdate(Logger,
                                                                                                  nameof(GetLiveHeatRaceCollectionObservable),
                                                                                                  id,
                                                                                                  offset,
                                                                                                   -1,
                                                                                                  clearCache),
                                                          DateTimeOffset.FromUnixTimeSeconds(1));
        }
    }
}
