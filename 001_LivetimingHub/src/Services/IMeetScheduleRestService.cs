/*
 * Exposes the schedule items of a meet id as an observable; clearCache defaults to false.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading;
using LivetimingHub.Models;

namespace LivetimingHub.Services
{
    public interface IMeetScheduleRestService
    {
        IObservable<IEnumerable<MeetScheduleItem>> GetMeetScheduleObservable(string id, CancellationToken cancellationToken, bool clearCache = false);
    }
}
