/*
 * Downloads a swim club's logo as bytes through the public API client.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace SwimLaneLive.Client.Services
{
    public class SwimClubLogoService
    {
        private IPublicApiManager PublicApiManager { get; }
        private ILogger Logger { get; }

        public SwimClubLogoService(IPublicApiManager publicApiManager, ILogger logger)
        {
            PublicApiManager = publicApiManager;
            Logger = logger;
        }

        public async Task<byte[]> DownloadSwimClubLogoAsync(string swimClubName, CancellationToken cancellationToken)
        {
            using HttpResponseMessage httpResponseMessage = await PublicApiManager.GetSwimClubLogoAsync(swimClubName, cancellationToken);
            // A non-success status yields an empty array rather than an exception, so callers can
            // test Length to spot a missing logo; the response is disposed either way.
            if (httpResponseMessage.IsSuccessStatusCode)
            {
                return await httpResponseMessage.Content.ReadAsByteArrayAsync();
            }
            return Array.Empty<byte>();
        }

    }
}
