/*
 * Exposes a meet's document collections as an observable stream; clearCache defaults to false and
 * is passed on to the implementation.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading;
using LivetimingHub.Models;

namespace LivetimingHub.Services
{
    public interface IDocumentsRestService
    {
        IObservable<IEnumerable<DocumentCollection>> GetDocumentObservable(string id, CancellationToken cancellationToken, bool clearCache = false);
    }
}
