/*
 * Refit contract for the static server: the same club-logo request under /api/static, returning
 * the raw response for the caller to inspect.
 */
using Refit;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace SwimLaneLive.Client.Services
{
    public interface IPublicStaticManager
    {
        [Get("/api/static/GetSwimClubLogo/swimClubName={swimclubname}")]
        Task<HttpResponseMessage> GetSwimClubLogoAsync(string swimclubname, CancellationToken cancellationToken);
    }
}
