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

        public SwimLaneLiveClientTests(ResultsServiceFixture service)
        {
            this.service = service;
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddSwimLaneLiveClient(service.Configuration);
            provider = services.BuildServiceProvider();
            ServicesCollectionExtensions.ServiceProvider = provider;
        }

        async Task<List<string>> ServiceFavorites()
        {
            using var client = new HttpClient();
            var json = await client.GetStringAsync(service.Uri + "securedapi/FavoriteSwimmers");
            return System.Text.Json.JsonSerializer.Deserialize<List<string>>(json);
        }

        [Fact]
        public async Task FavoriteSyncPushesLocalKeysAndMirrorsAddAndRemove()
        {
            var remote = provider.GetRequiredService<FavoriteSwimmers>();
            remote.SyncFavoriteSwimmerKeys = true;
            Assert.True(await remote.TryAddSwimmerAsync("Per Berg 2007"));

            var favorites = provider.GetRequiredService<ISecureApiManager>();
            var device = new FavoriteSwimmers(favorites, null);
            var synced = await device.FirstSyncFavoriteSwimmersAsync(new List<string> { "Ann Dahl 2008" });

            Assert.Equal(new[] { "ANN DAHL 2008", "PER BERG 2007" }, synced.OrderBy(x => x));
            Assert.Equal(new[] { "ANN DAHL 2008", "PER BERG 2007" }, await ServiceFavorites());

            Assert.True(await device.TryRemoveSwimmerAsync("ann dahl 2008"));
            Assert.Equal(new[] { "PER BERG 2007" }, await ServiceFavorites());
            Assert.Equal(new[] { "PER BERG 2007" }, device.FavoriteSwimmerKeys);

            remote.SyncFavoriteSwimmerKeys = false;
            Assert.False(await device.TryRemoveSwimmerAsync("Per Berg 2007"));
            Assert.Equal(new[] { "PER BERG 2007" }, await ServiceFavorites());
        }

        [Fact]
        public async Task ClubLogoDownloadGivesTheLogoOrNothing()
        {
            var logos = provider.GetRequiredService<SwimClubLogoService>();

            var logo = await logos.DownloadSwimClubLogoAsync("Tromsø SK", CancellationToken.None);
            var unknown = await logos.DownloadSwimClubLogoAsync("No Such Club", CancellationToken.None);

            Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "logos", "Tromsø SK.png")), logo);
            Assert.Empty(unknown);
        }
    }
}
