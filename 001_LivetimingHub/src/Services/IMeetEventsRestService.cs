/*
 * Exposes the events model of a meet id as an observable; clearCache defaults to false.
 */
using System;
using System.Reactive.Subjects;
using System.Threading;
using LivetimingHub.Models;

namespace LivetimingHub.Services
{
    public interface IMeetEventsRestService
    {
        IObservable<MeetEvents> GetMeetEventObservable(string id, CancellationToken cancellationToken, bool clearCache = false);
    }
}
