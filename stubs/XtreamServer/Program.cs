// Stand-in for the user's IPTV provider (an Xtream Codes panel), which cannot be had here.
// It serves player_api.php and get.php?type=m3u_plus from catalogue.json, working out each answer
// from that file per request (credentials, category filters, look-ups by id). /channels.m3u answers
// the same channel list without credentials in its address, so it can be added as a plain M3U playlist.
// Start: dotnet run --project stubs/XtreamServer -- --urls http://127.0.0.1:8080
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;

namespace XtreamServer;

public static class StubServer
{
    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateSlimBuilder(args).Build();
        var catalogue = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalogue.json")))!.AsObject();
        var account = catalogue["account"]!;

        bool SignedIn(HttpRequest req) =>
            req.Query["username"] == (string?)account["username"] && req.Query["password"] == (string?)account["password"];

        app.MapGet("/player_api.php", (HttpRequest req) =>
        {
            if (!SignedIn(req))
                return Json(new JsonObject { ["user_info"] = new JsonObject { ["auth"] = 0 } });
            string? categoryId = req.Query["category_id"];
            return (string?)req.Query["action"] switch
            {
                null => Json(new JsonObject
                {
                    ["user_info"] = new JsonObject
                    {
                        ["username"] = account["username"]!.DeepClone(), ["password"] = account["password"]!.DeepClone(),
                        ["auth"] = 1, ["status"] = account["status"]!.DeepClone(), ["exp_date"] = account["exp_date"]!.DeepClone(),
                        ["max_connections"] = account["max_connections"]!.DeepClone()
                    },
                    ["server_info"] = new JsonObject
                    {
                        ["url"] = req.Host.Host, ["port"] = req.Host.Port?.ToString(CultureInfo.InvariantCulture),
                        ["server_protocol"] = req.Scheme, ["timestamp_now"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
                    }
                }),
                "get_live_categories" => Json(catalogue["live_categories"]!.DeepClone()),
                "get_vod_categories" => Json(catalogue["vod_categories"]!.DeepClone()),
                "get_series_categories" => Json(catalogue["series_categories"]!.DeepClone()),
                "get_live_streams" => Json(List(catalogue["live_streams"]!, categoryId, "live")),
                "get_vod_streams" => Json(List(catalogue["vod_streams"]!, categoryId, "movie", "info")),
                "get_series" => Json(List(catalogue["series"]!, categoryId, null, "seasons")),
                "get_vod_info" => Json(VodInfo(Find(catalogue["vod_streams"]!, "stream_id", req.Query["vod_id"]))),
                "get_series_info" => Json(SeriesInfo(Find(catalogue["series"]!, "series_id", req.Query["series_id"]))),
                _ => Json(new JsonArray())
            };
        });

        IResult Channels(HttpRequest req)
        {
            var baseUrl = $"{req.Scheme}://{req.Host}";
            var groups = catalogue["live_categories"]!.AsArray()
                .ToDictionary(c => (string)c!["category_id"]!, c => (string)c!["category_name"]!);
            var m3u = new StringBuilder("#EXTM3U\n");
            foreach (var s in catalogue["live_streams"]!.AsArray())
            {
                var id = Text(s!["stream_id"]);
                m3u.Append($"#EXTINF:-1 tvg-id=\"\" tvg-name=\"{s["name"]}\" tvg-logo=\"{s["stream_icon"]}\" ")
                   .Append($"group-title=\"{groups.GetValueOrDefault(Text(s["category_id"]))}\",{s["name"]}\n")
                   .Append($"{baseUrl}/live/{account["username"]}/{account["password"]}/{id}.ts\n");
            }
            return Results.Text(m3u.ToString(), "audio/x-mpegurl");
        }

        app.MapGet("/get.php", (HttpRequest req) =>
            SignedIn(req) ? Channels(req) : Results.StatusCode(StatusCodes.Status401Unauthorized));
        app.MapGet("/channels.m3u", (HttpRequest req) => Channels(req));

        return app;
    }

    private static IResult Json(JsonNode node) => Results.Text(node.ToJsonString(), "application/json");

    private static string Text(JsonNode? node) => node?.ToString() ?? "";

    /// <summary>
    /// The catalogue's items in the category asked for (all without one), numbered, without the
    /// details that only the info actions give.
    /// </summary>
    private static JsonArray List(JsonNode items, string? categoryId, string? streamType, string? detailsKey = null)
    {
        var list = new JsonArray();
        foreach (var item in items.AsArray().Where(i => categoryId == null || Text(i!["category_id"]) == categoryId))
        {
            var copy = item!.DeepClone().AsObject();
            if (detailsKey != null) copy.Remove(detailsKey);
            copy["num"] = list.Count + 1;
            if (streamType != null) copy["stream_type"] = streamType;
            list.Add(copy);
        }
        return list;
    }

    private static JsonObject? Find(JsonNode items, string idKey, string? id) =>
        items.AsArray().FirstOrDefault(i => Text(i![idKey]) == id)?.AsObject();

    private static JsonObject VodInfo(JsonObject? movie)
    {
        if (movie == null) return new JsonObject();
        var info = movie["info"]!.DeepClone().AsObject();
        info["movie_image"] = movie["stream_icon"]!.DeepClone();
        info["rating"] = movie["rating"]!.DeepClone();
        return new JsonObject
        {
            ["info"] = info,
            ["movie_data"] = new JsonObject
            {
                ["stream_id"] = movie["stream_id"]!.DeepClone(), ["name"] = movie["name"]!.DeepClone(),
                ["added"] = movie["added"]!.DeepClone(), ["category_id"] = movie["category_id"]!.DeepClone(),
                ["container_extension"] = movie["container_extension"]!.DeepClone()
            }
        };
    }

    private static JsonObject SeriesInfo(JsonObject? series)
    {
        if (series == null) return new JsonObject();
        var info = series.DeepClone().AsObject();
        info.Remove("seasons");
        info.Remove("series_id");
        var seasons = new JsonArray();
        var episodes = new JsonObject();
        foreach (var season in series["seasons"]!.AsArray())
        {
            var number = Text(season!["season_number"]);
            var seasonEpisodes = new JsonArray();
            foreach (var ep in season["episodes"]!.AsArray())
            {
                var copy = ep!.DeepClone().AsObject();
                copy["season"] = season["season_number"]!.DeepClone();
                seasonEpisodes.Add(copy);
            }
            seasons.Add(new JsonObject
            {
                ["season_number"] = season["season_number"]!.DeepClone(), ["name"] = season["name"]!.DeepClone(),
                ["air_date"] = season["air_date"]!.DeepClone(), ["episode_count"] = seasonEpisodes.Count,
                ["cover"] = series["cover"]!.DeepClone()
            });
            episodes[number] = seasonEpisodes;
        }
        return new JsonObject { ["seasons"] = seasons, ["info"] = info, ["episodes"] = episodes };
    }
}
