/*
 * Refit route definitions for the live-timing REST API that return the raw HttpResponseMessage, so
 * each caller must check the status and read the body itself. Refit generates the implementation
 * at runtime. The Preserve attribute keeps every member from being stripped by the Android linker,
 * and the Headers attribute adds an Accept: application/json header to every request. Every method
 * is a GET, and each takes a CancellationToken that can abort the request.
 */
using Refit;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;

namespace LivetimingHub.Services
{
    [Android.Runtime.Preserve(AllMembers = true)]
    [Headers("Accept: application/json")]
    public interface IApiLivetimingCoreHub
    {
        [Get("/api/MeetList/{year}")]
        Task<HttpResponseMessage> GetMeets(string year, CancellationToken cancellationToken);

        [Get("/api/Swimmers/{id}")]
        Task<HttpResponseMessage> GetSwimmers(string id, CancellationToken cancellationToken);

        [Get("/api/Race/{id}/{eventNumber}")]
        Task<HttpResponseMessage> GetRaceEvent(string id, string eventNumber, CancellationToken cancellationToken);

        /// <summary>
        /// Refit fills route placeholders by parameter name, not by position, so swimclub lands
        /// before swimmers in the path even though the parameters are declared the other way round.
        /// </summary>
        [Get("/api/Race/{id}/{eventNumber}/0/{swimclub}/{swimmers}")]
        Task<HttpResponseMessage> GetRaceSwimmerEvent(string id, string eventNumber, string swimmers, string swimclub, CancellationToken cancellationToken);

        [Get("/api/MeetSchedule/{id}")]
        Task<HttpResponseMessage> GetMeetSchedule(string id, CancellationToken cancellationToken);

        [Get("/api/MeetEvents/{id}")]
        Task<HttpResponseMessage> GetMeetEvents(string id, CancellationToken cancellationToken);

        [Get("/api/Documents/{id}")]
        Task<HttpResponseMessage> GetDocuments(string id, CancellationToken cancellationToken);

        [Get("/api/LiveRaceCollection/{id}")]
        Task<HttpResponseMessage> GetLiveRaceCollection(string id, CancellationToken cancellationToken);

        /// <summary>
        /// This overload of GetLiveRaceCollection targets the V2 route. The int updateid is
        /// formatted into the last path segment, so id abc with 42 gives
        /// /api/LiveRaceCollectionV2/abc/42.
        /// </summary>
        [Get("/api/LiveRaceCollectionV2/{id}/{updateid}")]
        Task<HttpResponseMessage> GetLiveRaceCollection(string id, int updateid, CancellationToken cancellationToken);

        [Get("/api/LiveHeatRaceCollection/{id}/{eventNumber}/{heatNumber}")]
        Task<HttpResponseMessage> GetLiveHeatRaceCollection(string id, string eventNumber, string heatNumber, CancellationToken cancellationToken);

        [Get("/api/LiveRaceStart/{id}")]
        Task<HttpResponseMessage> GetLiveRaceStart(string id, CancellationToken cancellationToken);

        [Get("/api/IsMeetRunning/{id}")]
        Task<HttpResponseMessage> IsMeetRunning(string id, CancellationToken cancellationToken);

        [Get("/api/Live/{id}/updateId")]
        Task<HttpResponseMessage> GetLiveUpdateId(string id, CancellationToken cancellationToken);

        [Get("/api/Live/{id}/startId")]
        Task<HttpResponseMessage> GetLiveStartId(string id, CancellationToken cancellationToken);

        [Get("/api/servertimedelta")]
        Task<HttpResponseMessage> GetServerTimeDelta(CancellationToken cancellationToken);
    }
}
