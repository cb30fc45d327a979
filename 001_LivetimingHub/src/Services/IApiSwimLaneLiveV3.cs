/*
 * Refit lookup of a swimmer's trophies. The int birthYear and both names are placed into the path,
 * and the reply is deserialized into SwimmerTrophyModel items.
 */
using System.Threading;
using System.Threading.Tasks;
using Refit;
using System.Collections.Generic;
using LivetimingHub.Models;
using System.Net.Http;

namespace LivetimingHub.Services
{
    public interface IApiSwimLaneLiveV3
    {
        [Get("/api/awardsswimmer/{birthYear}/{lastName}/{firstName}")]
        Task<IEnumerable<SwimmerTrophyModel>> GetAwardsSwimmerAsync(int birthYear, string lastName, string firstName, CancellationToken cancellationToken);
    }
}
