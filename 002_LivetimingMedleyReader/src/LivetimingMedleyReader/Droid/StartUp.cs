/*
 * Builds the generic host once and hands its service provider to the static holders the rest of
 * the app resolves through. Init therefore has to run before any of those holders is used.
 * Configuration comes from the embedded appsettings.json, a content root set to the app data
 * directory, and an optional environment override for the server addresses. Services come from the
 * client libraries plus the Android window locator and billing support. Console logging shows
 * warnings and above, and only errors for the Microsoft, System and LivetimingHub categories.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using LivetimingMedleyReader.Droid.Helpers;
using LivetimingMedleyReader.Droid.Services;
using LivetimingHub;
using LivetimingHub.ViewModels;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SwimLaneLive.Client;
using SwimLaneLive.Client.Features.LogOn;
using DorriVia.Client.V3;
using Xamarin.Essentials;

namespace LivetimingMedleyReader.Droid
{
    public static class StartUp
    {
        public static IServiceProvider ServiceProvider {get; set;}
        public static void Init()
        {
            var assembly = Assembly.GetExecutingAssembly();

            // Getting appsettings.json file as resources in Xamarin.Android
            string jsonFileName = "LivetimingMedleyReader.Droid.appsettings.json";

            // The resource name is the default namespace plus the file name. The stream stays open
            // until Init returns, which covers Build, where the JSON is read.
            using var stream = assembly.GetManifestResourceStream(jsonFileName);

            var host = new HostBuilder()
                .ConfigureHostConfiguration(config =>
                {
                    // ContentRoot is supplied as a command-line style key so the host's content
                    // root becomes the app data directory.
                    config.AddCommandLine(new string[]
                    {
                        $"ContentRoot={FileSystem.AppDataDirectory}"
                    });
                    config.AddJsonStream(stream);
                    // The setting LTM_SERVICE_URI points every client at another service, such as
                    // the results-service replacement.
                    var serviceUri = Environment.GetEnvironmentVariable("LTM_SERVICE_URI");
                    // Sources added later override earlier ones, so when LTM_SERVICE_URI is set,
                    // its value replaces all three server URIs from the JSON.
                    if (serviceUri != null)
                        config.AddInMemoryCollection(new Dictionary<string, string>
                        {
                            ["SwimLaneLiveServerUri"] = serviceUri,
                            ["LivetimingMedleyReaderStaticServerUri"] = serviceUri,
                            ["DranoRaServerUri"] = serviceUri,
                        });
                })
                .ConfigureServices((c, x) => ConfigureServices(c, x))
                .ConfigureLogging(l => l
                .AddConsole(o => { o.DisableColors = true; })
                .AddFilter("Microsoft", LogLevel.Error)
                .AddFilter("System", LogLevel.Error)
                .AddFilter("LivetimingHub", LogLevel.Error)
                .SetMinimumLevel(LogLevel.Warning))
                .Build();

            // Init Services
            StartUp.ServiceProvider = host.Services;
            // Each holder gets the same provider, so singletons resolved through any of them are
            // the same instances.
            ServicesConfiguration.ServiceProvider = host.Services;
            ServicesCollectionExtensions.ServiceProvider = host.Services;
            ServicesConfigurationExtensions.ServiceProvider = host.Services;
        }
        static void ConfigureServices(HostBuilderContext ctx, IServiceCollection services)
        {
            // Add services from other projects
            services.AddTransient<IParentWindowLocatorService, AndroidParentWindowLocatorService>();

            // These client registrations read their settings from the host configuration,
            // including any LTM_SERVICE_URI override.
            services.AddSwimLaneLiveClient(ctx.Configuration);
            services.AddLivetimingHub();
            services.AddDorriViaClientV3(ctx.Configuration);

            
            // Registered as a singleton, so one BillingSupport instance lives as long as this
            // provider.
            services.AddSingleton<BillingSupport>();
        }
    }
}
