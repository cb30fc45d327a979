/*
 * Returns the schedule of a meet id as an observable over Akavache's local-machine cache under
 * "/api/MeetSchedule/{id}". Any cached schedule is emitted first. The blob API is asked for a
 * fresh one only when CacheEvaluator.NeedsUpdate, given the entry's age, the schedule timeout
 * setting and clearCache, decides the entry is stale. Fetched results replace the cached entry.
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
    public class MeetScheduleRestService : IMeetScheduleRestService
    {
        private ILogger Logger { get; }

        private IApiSwimLaneLiveBlob ApiSwimLaneLiveBlob { get; }

        public MeetScheduleRestService(
            ILogger<MeetScheduleRestService> logger,
            IApiSwimLaneLiveBlob apiSwimLaneLiveBlob)
        {
            Logger = logger;
            Logger.ClassInitialized(nameof(MeetScheduleRestService));

            // The blob API must be present. Construction throws ArgumentNullException otherwise,
            // after the initialization message has been logged.
            ApiSwimLaneLiveBlob = apiSwimLaneLiveBlob ?? throw new ArgumentNullException(nameof(apiSwimLaneLiveBlob));
        }

        public IObservable<IEnumerable<MeetScheduleItem>> GetMeetScheduleObservable(string id, CancellationToken cancellationToken, bool clearCache = false)
        {
            Logger.ModuleWithIdCalled(id);

            // No expiration or invalidate-on-error option is passed. A failed fetch therefore
            // leaves the existing cached schedule in place for later calls.
            return BlobCache.LocalMachine.GetAndFetchLatest("/api/MeetSchedule/" + id,
                                                          () => ApiSwimLaneLiveBlob.GetMeetSchedule(id, cancellationToken),
                                                          offset => CacheEvaluator.NeedsUpdate(Logger,
                                                                                                  nameof(GetMeetScheduleObservable),
                                                                                                  id,
                                                                                                  offset,
                                                                                                  LTMSettings.NetworkCacheTimeoutInSecondsMeetSchedule,
                                                                                                  clearCache));
        }
    }
}
