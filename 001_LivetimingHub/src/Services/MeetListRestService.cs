/*
 * Returns the list of meets for a year as an observable over an Akavache local-machine entry keyed
 * by that year. A cached list is emitted first. A fresh list is fetched from the blob API when
 * CacheEvaluator.NeedsUpdate, given the meet timeout setting and clearCache, says the entry is
 * stale. Because shouldInvalidateOnError is set, a failed fetch removes the cached entry.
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
    public class MeetListRestService : IMeetListRestService
    {
        private ILogger Logger { get; }

        private IApiSwimLaneLiveBlob ApiSwimLaneLiveBlob { get; }

        public MeetListRestService(
            ILogger<MeetListRestService> logger,
            IApiSwimLaneLiveBlob apiSwimLaneLiveBlob)
        {
            Logger = logger;
            Logger.ClassInitialized(nameof(MeetListRestService));
            ApiSwimLaneLiveBlob = apiSwimLaneLiveBlob ?? throw new ArgumentNullException(nameof(apiSwimLaneLiveBlob));
        }

        public IObservable<IEnumerable<MeetItem>> GetMeetListObservable(string year, CancellationToken cancellationToken, bool clearCache = false)
        {
            Logger.ModuleWithIdCalled(year);
            // Example: year "2" gives the key "/api/MeetList/2", and the same string is used as
            // the id in the log and in CacheEvaluator. The fetch awaits with
            // ConfigureAwait(false), so its continuation does not return to the caller's context.
            // With shouldInvalidateOnError, a network error invalidates the cached list, and the
            // next call starts without a cached copy.
            return BlobCache.LocalMachine.GetAndFetchLatest("/api/MeetList/" + year,
                                                               async () => await ApiSwimLaneLiveBlob.GetMeets(year, cancellationToken).ConfigureAwait(false),
                                                               offset => CacheEvaluator.NeedsUpdate(Logger,
                                                                                                  nameof(GetMeetListObservable),
                                                                                                  year,
                                                                                                  offset,
                                                                                                  LTMSettings.NetworkCacheTimeoutInSecondsMeet,
                                                                                                  clearCache),
                                                                                                  shouldInvalidateOnError: true);
        }
    }
}
