using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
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
            Server = ResultsService.ResultsServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
            Server.StartAsync().Wait();
            Uri = Server.Urls.First() + "/";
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

        public void Dispose() => Server.StopAsync().Wait();
    }

    [CollectionDefinition("service")]
    public class ServiceTestCollection : ICollectionFixture<ResultsServiceFixture>
    {
    }
}
