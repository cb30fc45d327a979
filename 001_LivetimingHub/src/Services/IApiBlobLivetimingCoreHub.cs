/*
 * Declares the live-timing backend's GET endpoints as a Refit interface from which Refit builds
 * the HTTP client. Every call sends Accept: application/json and takes a CancellationToken; most
 * return the raw HttpResponseMessage, leaving status checks and body parsing to the caller, while
 * GetLiveUpdateId and GetLiveStartId return a parsed int.
 */
using Refit;
using System.Threading.Tasks;
using System.Threading;
using System.Net.Http;

namespace LivetimingHub.Services
{
    /// <summary>
    /// Preserve with AllMembers stops the Xamarin.Android linker from removing the interface's
    /// members.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    [Headers("Accept: application/json")]
    public interface IApiBlobLivetimingCoreHub
    {
        [Get("/api/MeetList/{year}")]
        Task<HttpResponseMessage> GetMeets(string year, CancellationToken cancellationToken);

        [Get("/api/Swimmers/{id}")]
        Task<HttpResponseMessage> GetSwimmers(string id, CancellationToken cancellationToken);

        [Get("/api/Race/{id}/{eventNumber}")]
        Task<HttpResponseMessage> GetRaceEvent(string id, string eventNumber, CancellationToken cancellationToken);

        /// <summary>
        /// Refit fills route placeholders by parameter name, so swimmers and swimclub reach their
        /// slots despite being listed in the other order; the segment after eventNumber is a fixed
        /// 0.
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
        /// Overload picked by the int updateid argument; it calls the V2 route, while the id-only
        /// overload calls /api/LiveRaceCollection/{id}.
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
        Task<int> GetLiveUpdateId(string id, CancellationToken cancellationToken);

        [Get("/api/Live/{id}/startId")]
        Task<int> GetLiveStartId(string id, CancellationToken cancellationToken);



        [Get("/api/servertimedelta")]
        Task<HttpResponseMessage> GetServerTimeDelta(CancellationToken cancellationToken);
    }
}
