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

namespace ResultsService
{
    public static class ResultsServer
    {
        /// <summary>
        /// Builds the app. Settings: --urls (default http://127.0.0.1:5080) and --data (default data/ beside
        /// the program).
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");
            var app = builder.Build();
            var data = new MeetData(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data"));
            var favorites = new SortedSet<string>();

            // V3: the awards of a meet's swimmers.
            app.MapGet("/api/v3/AwardsMeetSwimmers/{id}", (string id) => data.Meet(id, "awards"));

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
            return app;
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

        static bool Valid(string name) => !string.IsNullOrEmpty(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && name != "..";
    }
}
