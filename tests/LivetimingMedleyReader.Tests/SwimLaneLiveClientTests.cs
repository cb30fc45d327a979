/*
 * Exercises the SwimLaneLive client against the local results service without the phone. Each test
 * class instance builds its own provider holding only that client, and sets the client's static
 * provider to it. Favourite changes are checked both in the client's own key list and in the list
 * the service returns over HTTP.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using SwimLaneLive.Client;
using SwimLaneLive.Client.Features.Favorites;
using SwimLaneLive.Client.Services;
using Xunit;

namespace LivetimingMedleyReader.Tests
{
    [Collection("service")]
    public class SwimLaneLiveClientTests
    {
        readonly ResultsServiceFixture service;
        readonly IServiceProvider provider;

        /// <summary>
        /// The static provider is overwritten here, so tests that run later in the collection start
        /// from this provider unless they compose again.
        /// </summary>
        public SwimLaneLiveClientTests(ResultsServiceFixture service)
        {
            this.service = service;
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddSwimLaneLiveClient(service.Configuration);
            provider = services.BuildServiceProvider();
            ServicesCollectionExtensions.ServiceProvider = provider;
        }

        /// <summary>
        /// Reads the service's favourites straight over HTTP, bypassing the client, as a JSON array
        /// of strings.
        /// </summary>
        async Task<List<string>> ServiceFavorites()
        {
            using var client = new HttpClient();
            var json = await client.GetStringAsync(service.Uri + "securedapi/FavoriteSwimmers");
            return System.Text.Json.JsonSerializer.Deserialize<List<string>>(json);
        }

        [Fact]
        public async Task RemovingAFavouriteReachesTheServiceOnlyWhileSyncIsOn()
        {
            var favorites = provider.GetRequiredService<FavoriteSwimmers>();
            // Sync must be on before the adds, so both swimmers also reach the service.
            favorites.SyncFavoriteSwimmerKeys = true;
            Assert.True(await favorites.TryAddSwimmerAsync("Per Berg 2007"));
            Assert.True(await favorites.TryAddSwimmerAsync("Ann Dahl 2008"));

            // The lower-case name still matches, and the entry is gone both from the service and
            // from the local keys, which hold names in upper case.
            Assert.True(await favorites.TryRemoveSwimmerAsync("ann dahl 2008"));
            Assert.DoesNotContain("ANN DAHL 2008", await ServiceFavorites());
            Assert.DoesNotContain("ANN DAHL 2008", favorites.FavoriteSwimmerKeys);

            favorites.SyncFavoriteSwimmerKeys = false;
            // With sync off, removal reports false and the service keeps the entry.
            Assert.False(await favorites.TryRemoveSwimmerAsync("Per Berg 2007"));
            Assert.Contains("PER BERG 2007", await ServiceFavorites());
        }

        [Fact]
        public async Task ClubLogoDownloadGivesTheLogoOrNothing()
        {
            var logos = provider.GetRequiredService<SwimClubLogoService>();

            var logo = await logos.DownloadSwimClubLogoAsync("Tromsø SK", CancellationToken.None);
            var unknown = await logos.DownloadSwimClubLogoAsync("No Such Club", CancellationToken.None);

            // A known club returns the bytes of its PNG from the test data folder.
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "logos", "Tromsø SK.png")), logo);
            // An unknown club returns an empty array, which Assert.Empty accepts.
            Assert.Empty(unknown);
        }
    }
}
