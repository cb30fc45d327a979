// Replacement for the results web service (and the secured and public SwimLaneLive APIs): an ASP.NET Core
// app that answers the routes the clients call from the meet data in JSON files under data/, computing each
// answer from that data. Favourites are kept in memory for the run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace ResultsService
{
    public static class ResultsServer
    {
        /// <summary>
        /// Builds the app. Settings: --urls (default http://127.0.0.1:5080), --data (default data/ beside the
        /// program), --heat-seconds (how long each live heat lasts, default 120) and --ntp-port (the SNTP port on
        /// 127.0.0.1, default 5123).
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");
            builder.Services.AddSingleton(new NtpResponder(int.Parse(builder.Configuration["ntp-port"] ?? "5123")));
            var app = builder.Build();
            var data = new MeetData(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data"));
            var favorites = new SortedSet<string>();
            var live = new LiveHeats(data, TimeSpan.FromSeconds(int.Parse(builder.Configuration["heat-seconds"] ?? "120")));

            // The meet list of a year, from the meets' start dates.
            app.MapGet("/api/MeetList/{year}", (string year) =>
                Results.Json(data.Read("meetlist").AsArray().Where(x => x["startDate"].GetValue<DateTime>().Year.ToString() == year).ToList()));
            app.MapGet("/api/Swimmers/{id}", (string id) => data.Meet(id, "swimmers"));
            app.MapGet("/api/MeetEvents/{id}", (string id) => data.Meet(id, "events"));
            app.MapGet("/api/MeetSchedule/{id}", (string id) => data.Meet(id, "schedule"));
            app.MapGet("/api/Documents/{id}", (string id) => data.Meet(id, "documents"));
            app.MapGet("/api/servertimedelta", () => 0L);

            // Races: of an event ("0" for all), then of clubs and swimmers by their meet numbers ("0" or empty for any).
            app.MapGet("/api/Race/{id}/{eventNumber}", (string id, int eventNumber) => data.Races(id, eventNumber, null, null));
            app.MapGet("/api/Race/{id}/{eventNumber}/0/{swimclub}/{swimmers?}", (string id, int eventNumber, string swimclub, string swimmers) =>
                data.Races(id, eventNumber, Numbers(swimclub), Numbers(swimmers)));

            // Live: the heats of the meet are swum one after the other, each for heat-seconds.
            app.MapGet("/api/Live/{id}/updateId", (string id) => live.Has(id) ? Results.Json(live.UpdateId(id)) : Results.NotFound());
            app.MapGet("/api/Live/{id}/startId", (string id) => live.Has(id) ? Results.Json(live.StartId) : Results.NotFound());
            app.MapGet("/api/LiveRaceCollection/{id}", (string id) => live.Has(id) ? Results.Json(live.Heat(id, null, null)) : Results.NotFound());
            app.MapGet("/api/LiveHeatRaceCollection/{id}/{eventNumber}/{heatNumber}", (string id, int eventNumber, int heatNumber) =>
                live.Has(id) ? Results.Json(live.Heat(id, eventNumber, heatNumber)) : Results.NotFound());

            // V3: the awards of a meet's swimmers.
            app.MapGet("/api/v3/AwardsMeetSwimmers/{id}", (string id) => data.Meet(id, "awards"));
            // The awards of a swimmer by birth year and names, from the meets' award data: one entry per award race.
            app.MapGet("/api/awardsswimmer/{birthYear}/{lastName}/{firstName}", (int birthYear, string lastName, string firstName) =>
                Results.Json(Directory.GetDirectories(Path.Combine(data.Folder, "meets"))
                    .SelectMany(x => data.Read("meets", Path.GetFileName(x), "awards")?.AsArray() ?? new JsonArray())
                    .Where(x => (int)x["swimmerBirthYear"] == birthYear && (string)x["swimmerLastName"] == lastName && (string)x["swimmerFirstName"] == firstName)
                    .SelectMany(x => x["awardCategory"].AsArray().SelectMany(category => category["award"].AsArray().SelectMany(award => award["awardRaces"].AsArray().Select(race => new
                    {
                        awardCategory = (string)category["awardCategory"],
                        award = (string)award["award"],
                        swimClubName = (string)race["swimClubName"],
                        awardYear = (int)race["awardYear"],
                        raceStroke = (string)race["raceStroke"],
                    })))).ToList()));

            // Secured favourite swimmers, kept for the run; the token is not checked.
            app.MapGet("/securedapi/FavoriteSwimmers", () => { lock (favorites) return favorites.ToList(); });
            app.MapPost("/securedapi/FavoriteSwimmers/AddFavoriteSwimmer/name={name}", (string name) => { lock (favorites) favorites.Add(name); return Results.Ok(); });
            app.MapPost("/securedapi/FavoriteSwimmers/RemoveFavoriteSwimmer/name={name}", (string name) =>
            {
                lock (favorites) return favorites.Remove(name) ? Results.Ok() : Results.NotFound();
            });

            // Club logos: PNG files by club name.
            app.MapGet("/api/PublicApi/GetSwimClubLogo/swimClubName={name}", (string name) => data.Logo(name));
            app.MapGet("/api/static/GetSwimClubLogo/swimClubName={name}", (string name) => data.Logo(name));
            // Stands in for the licence server: it always refuses.
            app.MapPost("/api/GoogleIAPValidation", () => Results.StatusCode(403));
            return app;
        }

        static HashSet<int> Numbers(string list)
        {
            var numbers = (list ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).Where(x => x != 0).ToHashSet();
            return numbers.Count == 0 ? null : numbers;
        }
    }

    /// <summary>
    /// The data folder: data/meets/{id}/{part}.json per meet and data/logos/{club}.png.
    /// </summary>
    public class MeetData
    {
        public MeetData(string folder) => Folder = folder;

        public string Folder { get; }

        public JsonNode Read(params string[] path)
        {
            var file = Path.Combine(new[] { Folder }.Concat(path).ToArray()) + ".json";
            return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : null;
        }

        /// <summary>
        /// One part of a meet, or 404 for an unknown meet or part.
        /// </summary>
        public IResult Meet(string id, string part) => Valid(id) && Read("meets", id, part) is { } node ? Results.Json(node) : Results.NotFound();

        public IResult Logo(string club)
        {
            var file = Path.Combine(Folder, "logos", club + ".png");
            return Valid(club) && File.Exists(file) ? Results.File(File.ReadAllBytes(file), "image/png") : Results.NotFound();
        }

        /// <summary>
        /// The meet's races of an event (0 for all), of the given clubs or swimmers (null for any).
        /// </summary>
        public IResult Races(string id, int eventNumber, HashSet<int> clubs, HashSet<int> swimmers)
        {
            if (!Valid(id) || Read("meets", id, "races") is not JsonArray races)
                return Results.NotFound();
            return Results.Json(races.Where(x =>
                (eventNumber == 0 || (int)x["eventNumber"] == eventNumber) &&
                (clubs == null || clubs.Contains((int)x["meetSwimClubNumber"])) &&
                (swimmers == null || swimmers.Contains((int)x["meetSwimmerNumber"]))).ToList());
        }

        static bool Valid(string name) => !string.IsNullOrEmpty(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && name != "..";
    }
}
