/*
 * Registers the app's REST services, view models and three Refit API clients on a service
 * collection through the AddLivetimingHub extension. The REST services are transient and most view
 * models are singletons. The three Refit clients share one HTTP setup and one retry policy built
 * here. The static ServiceProvider is where DocumentViewModel looks services up outside injection,
 * so it has to be assigned before that view model is built.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using LivetimingHub.Services;
using LivetimingHub.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Polly;
using Polly.Extensions.Http;
using Polly.Registry;
using Polly.Timeout;
using Refit;
using IServiceProvider = System.IServiceProvider;

namespace LivetimingHub
{
	/// <summary>
	/// Live configuration container for using swimlane Live webservice
	/// </summary>
	public static class ServicesConfiguration
	{
		/// <summary>
		/// DocumentViewModel reads this on every access to its meet information, so while it is
		/// null, constructing that view model throws a NullReferenceException.
		/// </summary>
		public static IServiceProvider ServiceProvider{ get; set; }
		/// <summary>
		/// Raised from the retry callback once per retry, so at most three times per request, and
		/// never marshalled to any particular thread here.
		/// </summary>
		public static event Action NetworkLoadingRetry;
		public static void AddLivetimingHub(this IServiceCollection services)
		{
			// Transient, so each resolution builds a new service instance and no two consumers
			// share one.
			services.AddTransient<IDocumentsRestService, DocumentsRestService>();
			services.AddTransient<ILiveHeatRaceCollectionRestService, LiveHeatRaceCollectionRestService>();
            services.AddTransient<ILiveRaceCollectionRestService, LiveRaceCollectionRestService>();
            services.AddTransient<IMeetEventsRestService, MeetEventsRestService>();
            services.AddTransient<IMeetListRestService, MeetListRestService>();
            services.AddTransient<IMeetScheduleRestService, MeetScheduleRestService>();
            services.AddTransient<IRacesRestService, RacesRestService>();
            services.AddTransient<ISwimmersRestService, SwimmersRestService>();
			services.AddTransient<ISwimmerAwardsRestService, SwimmerAwardsRestService>();
			
			// Singletons live as long as the provider, so subscriptions made in their constructors
			// persist; DocumentViewModel, for one, subscribes to
			// MeetInformationViewModel.ModelUpdated there.
			services.AddSingleton<IDocumentViewModel, DocumentViewModel>();
            services.AddSingleton<IInAppPurchaseViewModel, InAppPurchaseViewModel>();
            services.AddSingleton<ILiveEventRacesViewModel, LiveEventRacesViewModel>();
            services.AddSingleton<ILiveViewModel, LiveViewModel>();
            services.AddSingleton<IMeetEventsViewModel, MeetEventsViewModel>();
            services.AddSingleton<IMeetScheduleViewModel, MeetScheduleViewModel>();
            services.AddSingleton<IMeetListViewModel, MeetListViewModel>();
            services.AddSingleton<IPresentingLiveCollection, PresentingLiveCollection>();
            services.AddTransient<IEventRacesViewModel, EventRacesViewModel>();
            services.AddSingleton<ISwimmersViewModel, SwimmersViewModel>();
            services.AddTransient<ISwimmerRacesViewModel, SwimmerRacesMeetViewModel>();
			services.AddSingleton<IMeetInformationViewModel, MeetInformationViewModel>();
			
			var jitterer = Random.Shared;

			// Retries requests that fail with HttpRequestException, a 5xx or 408 status, or a
			// Polly timeout, up to three times after the first try. The wait is 2^attempt seconds
			// plus 0–999 ms of jitter, which gives about 2 s, then 4 s, then 8 s. A request that
			// keeps failing therefore waits roughly 14 to 17 seconds before its last error reaches
			// the caller.
			var waitAndRetryAsync = HttpPolicyExtensions.HandleTransientHttpError()
				.Or<TimeoutRejectedException>()
				.WaitAndRetryAsync(3, // exponential back off plus some random jitter
					retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)) + TimeSpan.FromMilliseconds(jitterer.Next(0, 1000)),
					(exception, waiting) => {
						NetworkLoadingRetry?.Invoke();
						Trace.TraceWarning($"Retry network in {waiting}");
					}
				);
			
			Policy.TimeoutAsync(90, TimeoutStrategy.Optimistic);

			// Unless LTM_SERVICE_URI is set, the blob client's base address differs from the other
			// two only by its trailing slash. Every request asks for JSON and sends no-cache,
			// no-store, max-age 0 and must-revalidate.
			services.AddRefitClient<IApiSwimLaneLiveBlob>()
				.ConfigureHttpClient(c => {
						c.BaseAddress = GlobalConstants.BlobServiceUri;
						c.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
						c.DefaultRequestHeaders.UserAgent.TryParseAdd("Livetiming Medley Reader");
						c.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true, MaxAge = new TimeSpan(0), MustRevalidate =  true};
				})
				.ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
				{
					AllowAutoRedirect = false,
					SslProtocols = SslProtocols.None,
					AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip
				})
				.AddPolicyHandler(waitAndRetryAsync);
				
			// The function and V3 clients share WebServiceUri and the same headers. Redirects are
			// not followed, SslProtocols.None leaves the protocol choice to the operating system,
			// and gzip or deflate responses are decompressed.
			services.AddRefitClient<IApiSwimLaneLiveFunction>()
				.ConfigureHttpClient(c => {
						c.BaseAddress = GlobalConstants.WebServiceUri;
						c.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
						c.DefaultRequestHeaders.UserAgent.TryParseAdd("Livetiming Medley Reader");
						c.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true, MaxAge = new TimeSpan(0), MustRevalidate =  true};
				})
				.ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
				{
					AllowAutoRedirect = false,
					SslProtocols = SslProtocols.None,
					AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip
				})
				.AddPolicyHandler(waitAndRetryAsync);
			
			services.AddRefitClient<IApiSwimLaneLiveV3>()
				.ConfigureHttpClient(c => {
						c.BaseAddress = GlobalConstants.WebServiceUri;
						c.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
						c.DefaultRequestHeaders.UserAgent.TryParseAdd("Livetiming Medley Reader");
						c.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true, MaxAge = new TimeSpan(0), MustRevalidate =  true};
				})
				.ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
				{
					AllowAutoRedirect = false,
					SslProtocols = SslProtocols.None,
					AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip
				})
				.AddPolicyHandler(waitAndRetryAsync);
		}
	}
}
