/*
 * Returns the meet events for an id as an observable over Akavache's local-machine cache. It emits
 * any copy stored under "/api/MeetEvents/{id}" and then, if CacheEvaluator.NeedsUpdate approves,
 * fetches a fresh copy from the blob API and stores it. Unlike the list services, the result is a
 * single MeetEvents object, not a sequence. Callers should be ready for a cached value followed by
 * a newer one.
 */
using Akavache;
using LivetimingHub.Helpers;
using LivetimingHub.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Reactive.Linq;
using System.Threading;
using LoggerExtensions = LivetimingHub.Helpers.LoggerExtensions;

namespace LivetimingHub.Services
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class MeetEventsRestService : IMeetEventsRestService
    {
        private ILogger Logger { get; }

        private IApiSwimLaneLiveBlob ApiSwimLaneLiveBlob { get; }

        public MeetEventsRestService(
            ILogger<MeetEventsRestService> logger,
            IApiSwimLaneLiveBlob apiSwimLaneLiveBlob)
        {
            Logger = logger;
            Logger.ClassInitialized(nameof(MeetEventsRestService));

            // The blob API is required. A null value stops construction with ArgumentNullException
            // after the initialization message has been logged.
            ApiSwimLaneLiveBlob = apiSwimLaneLiveBlob ?? throw new ArgumentNullException(nameof(apiSwimLaneLiveBlob));
        }

        public IObservable<MeetEvents> GetMeetEventObservable(string id, CancellationToken cancellationToken, bool clearCache = false)
        {
            Logger.ModuleWithIdCalled(id);
            // The meet-event timeout setting and clearCache go to CacheEvaluator, which judges the
            // cached entry's stored time offset. No expiration is passed, so the entry keeps
            // Akavache's default lifetime.
            return BlobCache.LocalMachine.GetAndFetchLatest("/api/MeetEvents/" + id,
                                                          () => ApiSwimLaneLiveBlob.GetMeetEvents(id, cancellationToken),
                                                          offset => CacheEvaluator.NeedsUpdate(Logger,
                                                                                                  nameof(GetMeetEventObservable),
                                                                                                  id,
                                                                                                  offset,
                                                                                                  LTMSettings.NetworkCacheTimeoutInSecondsMeetEvent,
                                                                                                  clearCache));
        }
    }
}
