/*
 * Refit contract for the secured favorite-swimmers endpoints: list, add and remove by name. Its
 * client is registered with AuthenticationHandler, so requests carry a bearer token whenever
 * sign-in succeeds.
 */
using Refit;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace SwimLaneLive.Client.Services
{
    public interface ISecureApiManager
    {
        [Get("/securedapi/FavoriteSwimmers")]
        Task<IEnumerable<string>> GetFavoriteSwimmers(CancellationToken cancellationToken);
        [Post("/securedapi/FavoriteSwimmers/AddFavoriteSwimmer/name={favoriteSwimmer}")]
        Task<HttpResponseMessage> AddFavoriteSwimmer(string favoriteSwimmer, CancellationToken cancellationToken);
        [Post("/securedapi/FavoriteSwimmers/RemoveFavoriteSwimmer/name={favoriteSwimmer}")]
        Task<HttpResponseMessage> RemoveFavoriteSwimmer(string favoriteSwimmer, CancellationToken cancellationToken);
    }
}
