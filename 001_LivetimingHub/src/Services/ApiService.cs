/*
 * Builds Refit clients for the API interface T in two variants: one over the named
 * "webRestService" HttpClient from the injected factory, and one over a hand-built HttpClient
 * aimed at GlobalConstants.BlobServiceUri. The constructor only stores two factory delegates. No
 * client or HTTP connection exists until GetRestApi or GetBlobRestApi invokes one of them.
 */
using LivetimingHub.Helpers;
using Refit;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace LivetimingHub.Services
{
    public class ApiService<T> : IApiService<T>
    {
        /// <summary>
        /// Factory for the default client. The factory decides how the underlying HttpClient is
        /// configured and pooled.
        /// </summary>
        private Func<T> CreateClient { get; }

        private Func<T> CreateBlobClient { get; }

        public ApiService(IHttpClientFactory httpClientFactory)
        {
            CreateClient = () => RestService.For<T>(httpClientFactory.CreateClient("webRestService"));
            CreateBlobClient = () =>
                                {
                                    // Redirect responses are returned as they are, not followed.
                                    // Gzip and deflate bodies are unpacked automatically. Every
                                    // request sends Cache-Control no-cache, no-store, max-age=0
                                    // and must-revalidate, which asks any cache along the way not
                                    // to store or reuse the response.
                                    var client = new HttpClient(new HttpClientHandler
                                    {
                                        AllowAutoRedirect = false,
                                        AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                                    })
                                    {
                                        BaseAddress = GlobalConstants.BlobServiceUri,
                                        DefaultRequestHeaders =
                                        {
                                            CacheControl = new CacheControlHeaderValue
                                            {
                                                NoCache = true,
                                                NoStore = true,
                                                MaxAge = new TimeSpan(0),
                                                MustRevalidate = true
                                            }
                                        }
                                    };

                                    return RestService.For<T>(client);
                                };
        }

        public T GetRestApi()
        {
            // Every call builds a fresh client.
            return CreateClient();
        }

        public T GetBlobRestApi()
        {
            // Like GetRestApi, each call creates a brand-new HttpClient and handler rather than
            // reusing an earlier one.
            return CreateBlobClient();
        }
    }
}
