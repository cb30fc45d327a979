/*
 * Provides the live race collection for an id as an observable over an Akavache local-machine
 * entry, fetched from the function API. The method has no clearCache parameter. It always hands
 * true to CacheEvaluator, together with the live-race timeout setting. Fetched results are stored
 * with an absolute expiration one second after the Unix epoch, a moment already past when they are
 * written. The constructor logs its initialization before checking the API dependency.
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
    public class LiveRaceCollectionRestService : ILiveRaceCollectionRestService
    {
        private ILogger Logger { get; }

        private IApiSwimLaneLiveFunction ApiSwimLaneLiveFunction { get; }

        public LiveRaceCollectionRestService(
            ILogger<LiveRaceCollectionRestService> logger,
            IApiSwimLaneLiveFunction apiSwimLaneLiveFunction)
        {
            Logger = logger;
            Logger.ClassInitialized(nameof(LiveRaceCollectionRestService));
            // Construction fails if the function API is null. By then the initialization message
            // has already been logged.
            ApiSwimLaneLiveFunction = apiSwimLaneLiveFunction ?? throw new ArgumentNullException(nameof(apiSwimLaneLiveFunction));
        }

        public IObservable<IEnumerable<RaceItem>> GetLiveRaceObservable(string id, CancellationToken cancellationToken)
        {
            Logger.ModuleWithIdCalled(id);
            // Key example: id "42" gives "/api/LiveRaceCollection/42". A null or empty id still
            // forms the key "/api/LiveRaceCollection/" and is passed on to the fetch, because
            // nothing rejects it here.
            return BlobCache.LocalMachine.GetAndFetchLatest("/api/LiveRaceCollection/" + id,
                                                          () => ApiSwimLaneLiveFunction.GetLiveRaceCollection(id, cancellationToken),
                                                          offset => CacheEvaluator.NeedsUpdate(Logger,
                                                                                                  nameof(GetLiveRaceObservable),
                                                                                                  id,
                                                                                                  offset,
                                                                                                  LTMSettings.NetworkCacheTimeoutInSecondsLiveRaceCollection,
                                                                                                  true),
                                                          DateTimeOffset.FromUnixTimeSeconds(1));
        }
    }
}
