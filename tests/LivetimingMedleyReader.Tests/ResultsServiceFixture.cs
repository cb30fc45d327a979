/*
 * Runs the results service on a local port for the whole "service" collection and points the app's
 * settings at it. App data and cache folders go into a new temp folder. The service address and
 * NTP port are set as environment variables and put in an in-memory configuration. Compose builds
 * a service provider from that configuration and installs it in three static provider properties,
 * so the last call sets the provider every test in the collection uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using DorriVia.Client.V3;
using LivetimingHub;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SwimLaneLive.Client;
using Xunit;

namespace LivetimingMedleyReader.Tests
{
    /// <summary>
    /// Starts stubs/ResultsService on 127.0.0.1 for the run, with the app's folders in a fresh temp folder.
    /// </summary>
    public class ResultsServiceFixture : IDisposable
    {
        public ResultsServiceFixture()
        {
            Xamarin.Essentials.FileSystem.AppDataDirectory = Directory.CreateTempSubdirectory("ltm-tests").FullName;
            Xamarin.Essentials.FileSystem.CacheDirectory = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "cache");
            // Port 0 lets the system pick free ports for both HTTP and NTP, so runs don't clash
            // over fixed ports.
            Server = ResultsService.ResultsServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--ntp-port", "0", "--heat-seconds", "6" });
            Server.StartAsync().Wait();
            // After start, Urls holds the bound address. The trailing slash lets callers append
            // relative paths such as "securedapi/FavoriteSwimmers".
            Uri = Server.Urls.First() + "/";
            // The settings that point the app's own addresses at the replacement.
            Environment.SetEnvironmentVariable("LTM_SERVICE_URI", Uri);
            // The NTP port can only be read from the responder once the server has started.
            Environment.SetEnvironmentVariable("LTM_NTP_SERVER", "127.0.0.1:" + Server.Services.GetRequiredService<ResultsService.NtpResponder>().Port);
            // All three client base addresses point at the same local service.
            Configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["SwimLaneLiveServerUri"] = Uri,
                ["LivetimingMedleyReaderStaticServerUri"] = Uri,
                ["DranoRaServerUri"] = Uri,
            }).Build();
        }

        public WebApplication Server { get; }

        public string Uri { get; }

        public IConfiguration Configuration { get; }

        /// <summary>
        /// The services as the app's StartUp composes them, with the static providers set.
        /// </summary>
        public IServiceProvider Compose()
        {
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddSwimLaneLiveClient(Configuration);
            services.AddLivetimingHub();
            services.AddDorriViaClientV3(Configuration);
            var provider = services.BuildServiceProvider();
            // These statics are shared by every test in the collection, so each Compose replaces
            // the providers that earlier tests installed.
            LivetimingHub.ServicesConfiguration.ServiceProvider = provider;
            SwimLaneLive.Client.ServicesCollectionExtensions.ServiceProvider = provider;
            DorriVia.Client.V3.ServicesConfigurationExtensions.ServiceProvider = provider;
            return provider;
        }

        /// <summary>
        /// Waits up to 20 seconds for a condition.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            // The condition is checked before any sleep, so a true condition returns at once.
            // Otherwise it is polled every 50 ms until 20 s pass, and then a TimeoutException is
            // thrown.
            var until = DateTime.UtcNow.AddSeconds(20);
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                    throw new TimeoutException();
                System.Threading.Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Called once, after the last test in the collection, and it blocks until the server has
        /// stopped.
        /// </summary>
        public void Dispose() => Server.StopAsync().Wait();
    }

    /// <summary>
    /// Every class marked [Collection("service")] shares one fixture instance, and xUnit runs those
    /// classes one after another, not in parallel.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceTestCollection : ICollectionFixture<ResultsServiceFixture>
    {
    }
}
