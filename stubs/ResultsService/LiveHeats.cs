// Part of the results-service replacement: the live heat. The heats of the meet with races (by event, then
// heat) are swum one after the other from the server's start, each for a fixed time, and over again; each
// lane swims its lap times as time passes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ResultsService
{
    public class LiveHeats
    {
        readonly MeetData data;
        readonly TimeSpan heatTime;
        readonly DateTime started = DateTime.UtcNow;

        public LiveHeats(MeetData data, TimeSpan heatTime)
        {
            this.data = data;
            this.heatTime = heatTime;
        }

        TimeSpan Elapsed => DateTime.UtcNow - started;

        long HeatIndex => (long)(Elapsed / heatTime);

        public bool Has(string id) => Races(id) != null;

        /// <summary>
        /// Changes with every new heat and with every new split in it.
        /// </summary>
        public int UpdateId(string id) => (int)HeatIndex * 1000 + Swum(id, null, null).Sum(x => x["laps"].AsArray().Count) + 1;

        /// <summary>
        /// The current heat's start as milliseconds since midnight, Central European Time.
        /// </summary>
        public int StartId => (int)TimeZoneInfo.ConvertTimeFromUtc(started + heatTime * HeatIndex, TimeZoneInfo.FindSystemTimeZoneById("CET")).TimeOfDay.TotalMilliseconds;

        List<JsonNode> Races(string id) => data.Read("meets", id, "races")?.AsArray().ToList();

        public List<JsonNode> Heat(string id, int? eventNumber, int? heatNumber)
        {
            var lanes = Swum(id, eventNumber, heatNumber);
            var updateId = UpdateId(id);
            foreach (var lane in lanes)
                lane["updateId"] = updateId;
            return lanes;
        }

        /// <summary>
        /// The lanes of a heat (the current one when none is named). Heats already swum are finished, later
        /// ones hold their entries, the current one is being swum: each lane has the laps it has swum by
        /// now, its latest split as its final time and, once it has finished, its place. A heat lasts its
        /// heat time or longer, so the slowest lane finishes in it.
        /// </summary>
        List<JsonNode> Swum(string id, int? eventNumber, int? heatNumber)
        {
            var races = Races(id);
            var heats = races.Select(x => ((int)x["eventNumber"], (int)x["heatNumber"])).Distinct().OrderBy(x => x).ToList();
            var currentIndex = (int)(HeatIndex % heats.Count);
            var heat = (eventNumber ?? heats[currentIndex].Item1, heatNumber ?? heats[currentIndex].Item2);
            var lanes = races.Where(x => ((int)x["eventNumber"], (int)x["heatNumber"]) == heat).OrderBy(x => (int)x["lane"]).ToList();
            var index = heats.IndexOf(heat);
            // Heats after the current one are still to come: they have their entries only.
            if (index > currentIndex)
                return lanes;
            var slowest = lanes.Max(x => x["estimatedLaps"].AsArray().Select(y => (int)y["time"]).DefaultIfEmpty(0).Max()) + 1000;
            var swum = index != currentIndex ? int.MaxValue : (int)((Elapsed - heatTime * HeatIndex).TotalMilliseconds * Math.Max(1, slowest / heatTime.TotalMilliseconds));
            foreach (var lane in lanes)
            {
                var laps = lane["estimatedLaps"].AsArray().Select(x => (int)x["time"]).ToList();
                var done = laps.Where(x => x <= swum).ToList();
                var finished = done.Count == laps.Count;
                lane["rowSource"] = finished ? 4 : 3;
                lane["laps"] = new JsonArray(done.Select(x => (JsonNode)new JsonObject { ["time"] = x }).ToArray());
                lane["calculatedLapTimes"] = done.Count == 0 ? new JsonArray() : new JsonArray(new JsonArray(done.Select(x => (JsonNode)new JsonObject { ["time"] = x, ["step"] = 50 }).ToArray()));
                lane["finalTime"] = done.LastOrDefault();
            }
            var order = lanes.Where(x => (int)x["rowSource"] == 4).OrderBy(x => (int)x["finalTime"]).ToList();
            foreach (var lane in lanes)
                lane["place"] = order.IndexOf(lane) + 1;
            return lanes;
        }
    }
}
