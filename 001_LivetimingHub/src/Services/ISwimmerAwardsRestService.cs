/*
 * Exposes a swimmer's trophies, found by birth year and by last and first name, as an observable;
 * clearCache defaults to false.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading;
using LivetimingHub.Models;

namespace LivetimingHub.Services
{
    public interface ISwimmerAwardsRestService
    {
        IObservable<IEnumerable<SwimmerTrophyModel>> GetAwardsObservable(int birthYear, string lastName, string firstName, CancellationToken cancellationToken, bool clearCache = false);        
    }
}
