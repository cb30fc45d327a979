/*
 * Returns the trophies of a swimmer, identified by birth year, last name and first name, as an
 * observable over Akavache's local-machine cache, fetched through the V3 API. The cached list is
 * emitted first. A fresh one is fetched when CacheEvaluator.NeedsUpdate, with the general timeout
 * setting and clearCache, reports the entry as stale. Because shouldInvalidateOnError is set, a
 * failed fetch removes the cached entry.
 */
using Akavache;
using LivetimingHub.Helpers;
using LivetimingHub.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;

namespace LivetimingHub.Services
{
    /// <summary>
    /// Unlike the sibling services, it carries no linker Preserve attribute. Its logger parameter
    /// is typed for MeetListRestService.
    /// </summary>
    public class SwimmerAwardsRestService : ISwimmerAwardsRestService
    {
        private ILogger Logger { get; }

        private IApiSwimLaneLiveV3 ApiSwimLaneLiveV3 { get; }

        public SwimmerAwardsRestService(
            ILogger<MeetListRestService> logger,
            IApiSwimLaneLiveV3 apiSwimLaneLiveV3)
        {
            Logger = logger;
            Logger.ClassInitialized(nameof(SwimmerAwardsRestService));
            ApiSwimLaneLiveV3 = apiSwimLaneLiveV3 ?? throw new ArgumentNullException(nameof(apiSwimLaneLiveV3));
        }

        /// <summary>
        /// The three identity values form both the cache key and the id given to CacheEvaluator. A
        /// null name interpolates as an empty segment.
        /// </summary>
        public IObservable<IEnumerable<SwimmerTrophyModel>> GetAwardsObservable(int birthYear, string lastName, string firstName, CancellationToken cancellationToken, bool clearCache = false)
        {
            Logger.ModuleWithIdCalled($"birthYear:{birthYear} - lastName:{lastName} - firstName{firstName}");
            // Key example: birth year 5, last name "X" and first name "Y" give
            // "/api/AwardsSwimmer/5/X/Y", and CacheEvaluator receives "5/X/Y". The fetch awaits
            // with ConfigureAwait(false). A fetch error invalidates the cached entry.
            return BlobCache.LocalMachine.GetAndFetchLatest($"/api/AwardsSwimmer/{birthYear}/{lastName}/{firstName}",
                                                               async () => await ApiSwimLaneLiveV3.GetAwardsSwimmerAsync(birthYear, lastName, firstName, cancellationToken).ConfigureAwait(false),
                                                               offset => CacheEvaluator.NeedsUpdate(Logger,
                                                                                                   nameof(GetAwardsObservable),
                                                                                                   $"{birthYear}/{lastName}/{firstName}",
                                                                                                   offset,
                                                                                                   LTMSettings.NetworkCacheTimeoutInSecondsGeneral,
                                                                                                   clearCache),
                                                                                                   shouldInvalidateOnError: true);
        }
    }
}
