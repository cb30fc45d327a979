/*
 * Exposes the meets of a year, passed as a string, as an observable; clearCache defaults to false.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading;
using LivetimingHub.Models;

namespace LivetimingHub.Services
{
    public interface IMeetListRestService
    {
        IObservable<IEnumerable<MeetItem>> GetMeetListObservable(string year, CancellationToken cancellationToken, bool clearCache = false);
    }

}
