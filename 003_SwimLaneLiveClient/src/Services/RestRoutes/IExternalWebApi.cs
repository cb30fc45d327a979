/*
 * Refit interfaces that fetch a swim club's PNG logo by name, one from an API host's /logo path
 * and one from a static host's /images/logo path, each returning the raw response.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Refit;

namespace SwimLaneLive.Client.Services.RestRoutes
{
    public interface IPublicApiManager
    {
        [Get("/logo/{swimclubname}.png")]
        Task<HttpResponseMessage> GetSwimClubLogoAsync(string swimclubname, CancellationToken cancellationToken);
    }

    public interface IPublicStaticManager
    {
        [Get("/images/logo/{swimclubname}.png")]
        Task<HttpResponseMessage> GetSwimClubLogoAsync(string swimclubname, CancellationToken cancellationToken);
    }
}
