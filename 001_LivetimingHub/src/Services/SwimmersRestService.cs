/*
 * Returns the swimmers for an id as an observable over Akavache's local-machine cache under
 * "/api/Swimmers/{id}". Any cached list is emitted first. The blob API is queried when
 * CacheEvaluator.NeedsUpdate, given the entry's age, the swimmer timeout setting and clearCache,
 * says so. The fresh list is then stored and emitted.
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
    public class SwimmersRestService : ISwimmersRestService
    {
        private ILogger<SwimmersRestService> Logger { get; }

        private IApiSwimLaneLiveBlob ApiSwimLaneLiveBlob { get; }

        public SwimmersRestService(
            ILogger<SwimmersRestService> logger,
            IApiSwimLaneLiveBlob apiSwimLaneLiveBlob)
        {
            Logger = logger;
            Logger.ClassInitialized(nameof(SwimmersRestService));

            ApiSwimLaneLiveBlob = apiSwimLaneLiveBlob ?? throw new ArgumentNullException(nameof(apiSwimLaneLiveBlob));
        }

        public IObservable<IEnumerable<SwimmerItem>> GetSwimmersObservable(string id, CancellationToken cancellationToken, bool clearCache = false)
        {
            Logger.ModuleWithIdCalled(id);

            // Example: id "9" gives the key "/api/Swimmers/9". Because shouldInvalidateOnError is
            // true, a failed blob fetch deletes this entry, so the next call has no cached
            // swimmers to emit first.
            return BlobCache.LocalMachine.GetAndFetchLatest("/api/Swimmers/" + id,
                                                          () => ApiSwimLaneLiveBlob.GetSwimmers(id, cancellationToken),
                                                          offset => CacheEvaluator.NeedsUpdate(Logger,nameof(GetSwimmersObservable),id,offset,LTMSettings.NetworkCacheTimeoutInSecondsSwimmer,   clearCache),
                                                          shouldInvalidateOnError: true);
        }
    }
}
