using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DorriVia.Client.V3
{
    /// <summary>
    /// The V3 results API client, in the form of a generated swagger client: the base address comes from
    /// the HttpClient it is given.
    /// </summary>
    public partial class swaggerClient
    {
        private readonly HttpClient _httpClient;

        public swaggerClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// GET api/v3/AwardsMeetSwimmers/{id}: the awards of the meet's swimmers. A status other than success
        /// throws HttpRequestException.
        /// </summary>
        public async Task<ICollection<SwimmerAwardsModel>> AwardsMeetSwimmersAsync(string id, CancellationToken cancellationToken)
        {
            using var response = await _httpClient.GetAsync($"api/v3/AwardsMeetSwimmers/{System.Uri.EscapeDataString(id)}", cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<SwimmerAwardsModel>>(json);
        }
    }
}
