/*
 * Refit contract for the server's public API that fetches a swim club's logo and returns the raw
 * response, so callers check the status themselves.
 */
using Refit;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace SwimLaneLive.Client.Services
{
    public interface IPublicApiManager
    {
        [Get("/api/PublicApi/GetSwimClubLogo/swimClubName={swimclubname}")]
        Task<HttpResponseMessage> GetSwimClubLogoAsync(string swimclubname, CancellationToken cancellationToken);
    }
}
