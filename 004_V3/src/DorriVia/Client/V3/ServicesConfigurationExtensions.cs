/*
 * Registers the awards meet swimmers view model as a singleton and its service as transient, then
 * sets up a named "swagger" HttpClient that retries on failure. The retry policy handles transient
 * HTTP errors and Polly timeout rejections. It waits an exponentially growing delay plus random
 * jitter and raises the static NetworkLoadingRetry event on every retry so subscribers can react.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;

using Polly;
using Polly.Extensions.Http;
using Polly.Timeout;

using DorriVia.Client.V3.Services;
using DorriVia.Client.V3.ViewModels;

using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace DorriVia.Client.V3
{
    public static class ServicesConfigurationExtensions
    {
        public static IServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// Raised from the retry callback once per retry, so at most three times for a single
        /// request.
        /// </summary>
        public static event Action NetworkLoadingRetry;

        public static void AddDorriViaClientV3(this IServiceCollection services, IConfiguration configuration)
        {
            var loggerFactory = LoggerFactory.Create(builder => builder.AddConsole());
            var logger = loggerFactory.CreateLogger("AddDranoRaClient");


            services.AddSingleton<IAwardsMeetSwimmersViewModel, AwardsMeetSwimmersViewModel>();
            services.AddTransient<IAwardsMeetSwimmersService, AwardsMeetSwimmersService>();

            var jitterer = Random.Shared;

            var waitAndRetryAsync = HttpPolicyExtensions.HandleTransientHttpError()
                .Or<TimeoutRejectedException>()
                .WaitAndRetryAsync(3,
                       retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)) +
                                       TimeSpan.FromMilliseconds(jitterer.Next(0, 10000)),
                       (exception, waiting) =>
                       {
                           NetworkLoadingRetry?.Invoke();
                           logger.LogWarning($"Retry network in {waiting}");
                       }
                       );

            var timeout = Policy.TimeoutAsync(90, TimeoutStrategy.Optimistic);

            services.AddHttpClient("swagger", c =>
            {
                // If the DranoRaServerUri key is absent, the Uri constructor receives null and
                // throws when the client is created.
                c.BaseAddress = new Uri(configuration["DranoRaServerUri"]);
                c.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                c.DefaultRequestHeaders.UserAgent.TryParseAdd("DorriVia.Client.V3");
                // Asks the server and any intermediaries not to serve a cached response or store
                // this one.
                c.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true, MaxAge = TimeSpan.Zero, MustRevalidate = true };
            })
                .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
                {
                    AllowAutoRedirect = false,
                    ServerCertificateCustomValidationCallback
                              = (HttpRequestMessage message, X509Certificate2 certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
                              =>
                    {
                        // A certificate is accepted only when the platform's own validation
                        // reported no policy errors.
                        return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                    },
                    SslProtocols = SslProtocols.None,
                    AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                })
                .AddPolicyHandler(waitAndRetryAsync)
                ;

        }
    }
}
