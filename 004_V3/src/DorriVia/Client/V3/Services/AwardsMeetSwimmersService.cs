/*
 * Serves the award swimmers of one meet as an observable backed by Akavache's local-machine cache.
 * Each call wraps the named "swagger" HttpClient in a new generated client and hands
 * GetAndFetchLatest a cache key built from the id, a fetch delegate and a staleness predicate.
 * Subscribers can therefore receive a cached result first and then a freshly fetched one.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Akavache;
using Microsoft.Extensions.Logging;
using DorriVia.Client.V3;

namespace DorriVia.Client.V3.Services
{
    public interface IAwardsMeetSwimmersService
    {
        IObservable<IEnumerable<SwimmerAwardsModel>> GetAwardsMeetSwimmersObservable(string id, CancellationToken? cancellationToken, bool clearCache = false);
    }
    public class AwardsMeetSwimmersService : IAwardsMeetSwimmersService
    {
        private HttpClient HttpClient { get; }
        private ILogger<AwardsMeetSwimmersService> Logger { get; }
        public AwardsMeetSwimmersService(IHttpClientFactory httpClientFactory, ILogger<AwardsMeetSwimmersService> logger)
        {
            HttpClient = httpClientFactory.CreateClient("swagger");
            Logger = logger;
        }

        public IObservable<IEnumerable<SwimmerAwardsModel>> GetAwardsMeetSwimmersObservable(string id, CancellationToken? cancellationToken, bool clearCache = false)
        {
            Logger.LogDebug("{0} module called with id: {1}", nameof(GetAwardsMeetSwimmersObservable), id);
            var localMachine = Akavache.BlobCache.LocalMachine;
            var client = new swaggerClient(HttpClient);
            // CacheEvaluator.NeedsUpdate decides from the cached entry's age, the limit 30 and
            // clearCache whether to refetch; no absolute expiration is set, and a failed fetch
            // invalidates the cached entry.
            return localMachine.GetAndFetchLatest(
                            key: $"/api/v3/AwardsMeetSwimmers/{id}",
                             fetchFunc: () => client.AwardsMeetSwimmersAsync(id, cancellationToken ?? CancellationToken.None), 
                             fetchPredicate: (offset) => CacheEvaluator.NeedsUpdate(Logger, nameof(GetAwardsMeetSwimmersObservable), id, offset, 30, clearCache),
                             absoluteExpiration: null,
                             shouldInvalidateOnError: true);
        }
    }
}
