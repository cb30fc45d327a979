/*
 * Registers the client's services: the B2C sign-in service and favorites as singletons, three
 * Refit HTTP clients and the logo service. Each client shares one retry policy and the same JSON,
 * user-agent and no-cache headers. The secured client also runs AuthenticationHandler, which
 * attaches a B2C bearer token. AuthenticationHandler and B2CAuthenticationService find their
 * dependencies through the static ServiceProvider, so the host must assign it after building the
 * container and before any secured request.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Client;
using Polly;
using Polly.Extensions.Http;
using Polly.Timeout;
using Refit;
using SwimLaneLive.Client.Features.Favorites;
using SwimLaneLive.Client.Features.LogOn;
using SwimLaneLive.Client.Services;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace SwimLaneLive.Client
{
    public static class ServicesCollectionExtensions
    {
        /// <summary>
        /// Set by the host; while it is null, AuthenticationHandler sends requests without a token
        /// and sign-in gets no parent window.
        /// </summary>
        public static IServiceProvider ServiceProvider { get; set; }
        public static void AddSwimLaneLiveClient(this IServiceCollection services, IConfiguration configuration)
        {
            // A console logger built here, apart from the container, so that the retry callback
            // has a logger at registration time.
            var loggerFactory = LoggerFactory.Create(builder => builder.AddConsole());
            var logger = loggerFactory.CreateLogger("AddSwimLaneLiveClient");

            services.AddSingleton<B2CAuthenticationService>();
            services.AddSingleton<FavoriteSwimmers>();

            var jitterer = Random.Shared;
            // Retries up to three times on 5xx, 408, HttpRequestException or a Polly timeout. The
            // wait is 2^attempt seconds plus 0–999 ms of jitter, so roughly 2, 4, then 8 seconds.
            var exponentialRetryPolicy = HttpPolicyExtensions.HandleTransientHttpError()
                .Or<TimeoutRejectedException>()
                .WaitAndRetryAsync(3,
                  retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
                                  + TimeSpan.FromMilliseconds(jitterer.Next(0, 1000)),
                  onRetry: (exception, waiting) => logger.LogWarning("Retry network in {0}", waiting)
                );

            var timeout =  Policy.TimeoutAsync(90, Polly.Timeout.TimeoutStrategy.Optimistic);
            services.AddRefitClient<IPublicApiManager>().ConfigureHttpClient(c =>
            {
                // new Uri throws if the SwimLaneLiveServerUri setting is missing; this happens
                // when a client is first created, not at registration.
                c.BaseAddress = new Uri(configuration["SwimLaneLiveServerUri"]);
                var accept = new MediaTypeWithQualityHeaderValue("application/json");
                c.DefaultRequestHeaders.Accept.Add(accept);
                c.DefaultRequestHeaders.UserAgent.TryParseAdd("Livetiming Medley Reader");
                // Tells servers and caches not to store or reuse responses, so each call fetches
                // fresh data.
                c.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
                {
                    NoCache = true,
                    NoStore = true,
                    MaxAge = new TimeSpan(0),
                    MustRevalidate = true
                };
            }).ConfigurePrimaryHttpMessageHandler(() =>
                        new HttpClientHandler
                        {
                            SslProtocols = SslProtocols.None,
                            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                            AllowAutoRedirect = false
                        })
                    .AddPolicyHandler(exponentialRetryPolicy);
            // Built with a factory so that the constructor's plain ILogger parameter gets a typed
            // logger from ILoggerFactory. This throws if logging is not registered.
            services.AddTransient(sp => new SwimClubLogoService(sp.GetRequiredService<IPublicApiManager>(), sp.GetRequiredService<ILoggerFactory>().CreateLogger<SwimClubLogoService>()));


            services.AddRefitClient<IPublicStaticManager>().ConfigureHttpClient(c =>
            {
                c.BaseAddress = new Uri(configuration["LivetimingMedleyReaderStaticServerUri"]);
                var accept = new MediaTypeWithQualityHeaderValue("application/json");
                c.DefaultRequestHeaders.Accept.Add(accept);
                c.DefaultRequestHeaders.UserAgent.TryParseAdd("Livetiming Medley Reader");
                c.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
                {
                    NoCache = true,
                    NoStore = true,
                    MaxAge = new TimeSpan(0),
                    MustRevalidate = true
                };
            }).ConfigurePrimaryHttpMessageHandler(() =>
                       new HttpClientHandler
                       {
                           SslProtocols = SslProtocols.None,
                           AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                           AllowAutoRedirect = false
                       })
                   .AddPolicyHandler(exponentialRetryPolicy);

            services.AddTransient<AuthenticationHandler>();
            services.AddRefitClient<ISecureApiManager>().ConfigureHttpClient(c =>
            {
                c.BaseAddress = new Uri(configuration["SwimLaneLiveServerUri"]);
                var accept = new MediaTypeWithQualityHeaderValue("application/json");
                c.DefaultRequestHeaders.Accept.Add(accept);
                c.DefaultRequestHeaders.UserAgent.TryParseAdd("Livetiming Medley Reader");
                c.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
                {
                    NoCache = true,
                    NoStore = true,
                    MaxAge = new TimeSpan(0),
                    MustRevalidate = true
                };
            }).ConfigurePrimaryHttpMessageHandler(() =>
                        new HttpClientHandler
                        {
                            SslProtocols = SslProtocols.None,
                            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                            AllowAutoRedirect = false
                        })
                    .AddPolicyHandler(exponentialRetryPolicy).AddHttpMessageHandler<AuthenticationHandler>();



        }
    }

    /// <summary>
    /// Tries to get a B2C token before each request but never holds the request back. The request
    /// is sent without an Authorization header when sign-in is unavailable or fails.
    /// </summary>
    public class AuthenticationHandler : DelegatingHandler
    {
        protected override async System.Threading.Tasks.Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            AuthenticationResult tokenResult = null;
            if (SigninToAzure != null)
            {
                try
                {
                    // May open an interactive prompt when no silent token is available, so a
                    // request can wait on the user.
                    tokenResult = await SigninToAzure.SignInAsync().ConfigureAwait(true);
                     if (tokenResult != null)
                    {
                        if (request?.Headers != null)
                            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", tokenResult.AccessToken);
                    }
                }
                catch (Exception ex)
                {
                    // A sign-in failure is only logged; the request below still goes out without a
                    // token.
                    LoggerFactory?.CreateLogger(typeof(AuthenticationHandler))?.LogCritical(ex.Message,ex);
                }
            }
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(true);
        }
        /// <summary>
        /// Both dependencies are resolved from the static provider on each access instead of being
        /// injected, so they stay null until ServiceProvider is set.
        /// </summary>
        private B2CAuthenticationService SigninToAzure => (B2CAuthenticationService)ServicesCollectionExtensions.ServiceProvider?.GetService(typeof(B2CAuthenticationService));
        private ILoggerFactory LoggerFactory => (ILoggerFactory)ServicesCollectionExtensions.ServiceProvider?.GetService(typeof(ILoggerFactory));
    }
}
