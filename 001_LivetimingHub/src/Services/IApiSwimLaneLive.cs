/*
 * Two Refit interfaces over the same routes as the raw hub API, but with typed results that Refit
 * deserializes from the JSON body into the model types. The blob interface covers the meet list,
 * swimmers, races, schedule, events, documents and server time delta. The function interface
 * covers swimmer races and the live endpoints. With typed results, Refit throws an ApiException on
 * a non-success status instead of returning the response.
 */
using System.Threading;
using System.Threading.Tasks;
using Refit;
using System.Collections.Generic;
using LivetimingHub.Models;

namespace LivetimingHub.Services
{
    public interface IApiSwimLaneLiveBlob
    {
        [Get("/api/MeetList/{year}")]
        Task<IEnumerable<MeetItem>> GetMeets(string year, CancellationToken cancellationToken);

        [Get("/api/Swimmers/{id}")]
        Task<IEnumerable<SwimmerItem>> GetSwimmers(string id, CancellationToken cancellationToken);

        [Get("/api/Race/{id}/{eventNumber}")]
        Task<IEnumerable<RaceItem>> GetEventRaces(string id, string eventNumber, CancellationToken cancellationToken);

        [Get("/api/Race/{id}/{eventNumber}/0/{swimclub}/{swimmers}")]
        Task<IEnumerable<RaceItem>> GetSwimmerRaces(string id, string eventNumber, string swimmers, string swimclub, CancellationToken cancellationToken);

        [Get("/api/MeetSchedule/{id}")]
        Task<IEnumerable<MeetScheduleItem>> GetMeetSchedule(string id, CancellationToken cancellationToken);

        [Get("/api/MeetEvents/{id}")]
        Task<MeetEvents> GetMeetEvents(string id, CancellationToken cancellationToken);

        [Get("/api/Documents/{id}")]
        Task<IEnumerable<DocumentCollection>> GetDocuments(string id, CancellationToken cancellationToken);

        /// <summary>
        /// The body is read as a single long value.
        /// </summary>
        [Get("/api/servertimedelta")]
        Task<long> GetServerTimeDelta(CancellationToken cancellationToken);
    }

    public interface IApiSwimLaneLiveFunction
    {
        /// <summary>
        /// Same route as GetSwimmerRaces in the blob interface. The path puts swimclub before
        /// swimmers because Refit binds placeholders by name.
        /// </summary>
        [Get("/api/Race/{id}/{eventNumber}/0/{swimclub}/{swimmers}")]
        Task<IEnumerable<RaceItem>> GetSwimmerRaces(string id, string eventNumber, string swimmers, string swimclub, CancellationToken cancellationToken);

        [Get("/api/LiveRaceCollection/{id}")]
        Task<IEnumerable<RaceItem>> GetLiveRaceCollection(string id, CancellationToken cancellationToken);

        [Get("/api/LiveHeatRaceCollection/{id}/{eventNumber}/{heatNumber}")]
        Task<IEnumerable<RaceItem>> GetLiveHeatRaceCollection(string id, string eventNumber, string heatNumber, CancellationToken cancellationToken);

        /// <summary>
        /// Both live id calls read the response body as a plain int rather than as a model.
        /// </summary>
        [Get("/api/Live/{id}/updateId")]
        Task<int> GetLiveUpdateId(string id, CancellationToken cancellationToken);

        [Get("/api/Live/{id}/startId")]
        Task<int> GetLiveStartId(string id, CancellationToken cancellationToken);
    }
}
