/*
 * Refit contract for the favorite swimmers endpoint: GET returns the key list, while PUT and
 * DELETE take a key in the route and return the raw response, leaving status checks to callers.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Refit;

namespace SwimLaneLive.Client.Services.RestRoutes
{
    public interface ISecureApiManager
    {
        [Get("/api/FavoriteSwimmers")]
        Task<System.Collections.Generic.IEnumerable<string>> GetFavoriteSwimmers(CancellationToken cancellationToken);

        [Put("/api/FavoriteSwimmers/{favoriteSwimmer}")]
        Task<HttpResponseMessage> AddFavoriteSwimmer(string favoriteSwimmer, CancellationToken cancellationToken);

        [Delete("/api/FavoriteSwimmers/{favoriteSwimmer}")]
        Task<HttpResponseMessage> RemoveFavoriteSwimmer(string favoriteSwimmer, CancellationToken cancellationToken);
    }
}
