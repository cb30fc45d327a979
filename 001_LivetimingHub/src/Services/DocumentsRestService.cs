/*
 * Exposes the document collections for an id as an observable backed by Akavache's local-machine
 * cache. GetAndFetchLatest first emits the copy cached under "/api/Documents/{id}", if one exists.
 * It then calls the blob API only when CacheEvaluator.NeedsUpdate accepts the age of that copy,
 * and stores and emits the fresh result. A subscriber may therefore receive zero, one or two
 * values.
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
    /// <summary>
    /// Tells the Xamarin.Android linker to keep every member of this type, so none is removed
    /// during linking.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    public class DocumentsRestService : IDocumentsRestService
    {
        private ILogger<DocumentsRestService> Logger { get; }

        private IApiSwimLaneLiveBlob ApiSwimLaneLiveBlob { get; }

        public DocumentsRestService(
            ILogger<DocumentsRestService> logger,
            IApiSwimLaneLiveBlob apiSwimLaneLiveBlob)
        {
            Logger = logger;
            // A missing blob API makes construction fail immediately. The logger is stored without
            // any null check.
            ApiSwimLaneLiveBlob = apiSwimLaneLiveBlob ?? throw new ArgumentNullException(nameof(apiSwimLaneLiveBlob));

            Logger.ClassInitialized(nameof(DocumentsRestService));
        }

        public IObservable<IEnumerable<DocumentCollection>> GetDocumentObservable(string id, CancellationToken cancellationToken, bool clearCache = false)
        {
            Logger.ModuleWithIdCalled(id);

            // CacheEvaluator receives the entry's stored time offset, the swimmer timeout setting
            // and clearCache, and decides from these whether a network fetch follows the cached
            // emission.
            return BlobCache.LocalMachine.GetAndFetchLatest("/api/Documents/" + id,
                                                              () => ApiSwimLaneLiveBlob.GetDocuments(id, cancellationToken),
                                                              offset => CacheEvaluator.NeedsUpdate(Logger,
                                                                                                  nameof(GetDocumentObservable),
                                                                                                  id,
                                                                                                  offset,
                                                                                                  LTMSettings.NetworkCacheTimeoutInSecondsSwimmer,
                                                                                                  clearCache));
        }
    }
}
