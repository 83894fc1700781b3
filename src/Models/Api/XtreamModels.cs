/*
 * These classes describe the answers of player_api.php. XtreamAuthResponse wraps the user info,
 * whose expiry text converts to a local time. The category, live, VOD and series classes describe
 * list entries, with VOD and series sharing the rating fields of XtreamRatedItem. VodInfoResponse
 * serves both detail calls and nests XtreamMediaInfo for the item and for each episode. Properties
 * whose key is absent keep their defaults: null for references and 0 for ints.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Serialization;

namespace SyroNex.Models.Api;

// The JSON shapes of an Xtream Codes player_api.php. Providers send many numbers as strings and some
// strings as numbers; XtreamApiService reads both through FlexibleStringConverter and FlexibleIntConverter.

public class XtreamAuthResponse
{
    /// <summary>
    /// Stays null when the answer has no user_info key.
    /// </summary>
    [JsonPropertyName("user_info")] public XtreamUserInfo? UserInfo { get; set; }
}

public class XtreamUserInfo
{
    [JsonPropertyName("auth")] public int Auth { get; set; }
    [JsonPropertyName("status")] public string? Status { get; set; }
    /// <summary>
    /// Unix seconds as text; null for an account that does not expire.
    /// </summary>
    [JsonPropertyName("exp_date")] public string? ExpDate { get; set; }

    /// <summary>
    /// Only whole-number text parses; "1.5e9", blank text or null gives null, the same as an
    /// account without expiry.
    /// </summary>
    public DateTime? GetExpirationDate() =>
        long.TryParse(ExpDate, NumberStyles.Integer, CultureInfo.InvariantCulture, out var seconds)
            ? DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime
            : null;
}

public class XtreamCategory
{
    /// <summary>
    /// Kept as text; the live, VOD and series entries carry their category as text as well.
    /// </summary>
    [JsonPropertyName("category_id")] public string? CategoryId { get; set; }
    [JsonPropertyName("category_name")] public string? CategoryName { get; set; }
}

public class XtreamLiveStream
{
    [JsonPropertyName("stream_id")] public int StreamId { get; set; }
    [JsonPropertyName("name")] public string? Name { get; set; }
    [JsonPropertyName("stream_icon")] public string? StreamIcon { get; set; }
    [JsonPropertyName("category_id")] public string? CategoryId { get; set; }
}

public abstract class XtreamRatedItem
{
    [JsonPropertyName("rating")] public string? Rating { get; set; }
    /// <summary>
    /// GetRatingValue reads Rating and not this field. For example, Rating "7.4" gives 7.4 whatever
    /// this holds, and "7,4" fails the invariant parse and gives 0.
    /// </summary>
    [JsonPropertyName("rating_5based")] public string? Rating5Based { get; set; }

    /// <summary>
    /// The 10-based rating; blank or unreadable text gives 0.
    /// </summary>
    public double GetRatingValue() =>
        double.TryParse(Rating, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;
}

public class XtreamVodStream : XtreamRatedItem
{
    [JsonPropertyName("stream_id")] public int StreamId { get; set; }
    [JsonPropertyName("num")] public int Num { get; set; }
    [JsonPropertyName("name")] public string? Name { get; set; }
    [JsonPropertyName("stream_icon")] public string? StreamIcon { get; set; }
    [JsonPropertyName("added")] public string? Added { get; set; }
    [JsonPropertyName("category_id")] public string? CategoryId { get; set; }
    /// <summary>
    /// The file extension of the stream, kept apart from the name.
    /// </summary>
    [JsonPropertyName("container_extension")] public string? ContainerExtension { get; set; }
}

public class XtreamSeriesStream : XtreamRatedItem
{
    [JsonPropertyName("series_id")] public int SeriesId { get; set; }
    [JsonPropertyName("name")] public string? Name { get; set; }
    [JsonPropertyName("cover")] public string? Cover { get; set; }
    [JsonPropertyName("plot")] public string? Plot { get; set; }
    [JsonPropertyName("cast")] public string? Cast { get; set; }
    [JsonPropertyName("director")] public string? Director { get; set; }
    [JsonPropertyName("genre")] public string? Genre { get; set; }
    [JsonPropertyName("releaseDate")] public string? ReleaseDate { get; set; }
    [JsonPropertyName("last_modified")] public string? LastModified { get; set; }
    /// <summary>
    /// A list of image URLs; it stays null when the key is missing.
    /// </summary>
    [JsonPropertyName("backdrop_path")] public List<string>? BackdropPath { get; set; }
    [JsonPropertyName("youtube_trailer")] public string? YoutubeTrailer { get; set; }
    [JsonPropertyName("category_id")] public string? CategoryId { get; set; }
}

/// <summary>
/// The answer to get_vod_info (Info and MovieData) and to get_series_info (Info, Seasons and Episodes
/// keyed by the season number as text).
/// </summary>
public class VodInfoResponse
{
    [JsonPropertyName("info")] public XtreamMediaInfo? Info { get; set; }
    [JsonPropertyName("movie_data")] public XtreamMovieData? MovieData { get; set; }
    /// <summary>
    /// The season list and the Episodes keys are separate data; a season listed here may have no
    /// key in Episodes, and the reverse.
    /// </summary>
    [JsonPropertyName("seasons")] public List<XtreamSeasonInfo>? Seasons { get; set; }
    [JsonPropertyName("episodes")] public Dictionary<string, List<XtreamEpisodeInfo>>? Episodes { get; set; }
}

/// <summary>
/// Details of a movie, a series or an episode. Matching is case-insensitive, so "releasedate" (movies)
/// and "releaseDate" (series) both land in ReleaseDate.
/// </summary>
public class XtreamMediaInfo
{
    [JsonPropertyName("plot")] public string? Plot { get; set; }
    [JsonPropertyName("cast")] public string? Cast { get; set; }
    [JsonPropertyName("director")] public string? Director { get; set; }
    [JsonPropertyName("genre")] public string? Genre { get; set; }
    [JsonPropertyName("releaseDate")] public string? ReleaseDate { get; set; }
    [JsonPropertyName("duration")] public string? Duration { get; set; }
    /// <summary>
    /// With the flexible int reading, "5400" gives 5400, and blank text or null gives 0.
    /// </summary>
    [JsonPropertyName("duration_secs")] public int DurationSecs { get; set; }
    [JsonPropertyName("movie_image")] public string? MovieImage { get; set; }
    [JsonPropertyName("cover_big")] public string? CoverBig { get; set; }
    [JsonPropertyName("rating")] public string? Rating { get; set; }
    [JsonPropertyName("backdrop_path")] public List<string>? BackdropPath { get; set; }
    [JsonPropertyName("youtube_trailer")] public string? YoutubeTrailer { get; set; }
}

public class XtreamMovieData
{
    [JsonPropertyName("container_extension")] public string? ContainerExtension { get; set; }
}

public class XtreamSeasonInfo
{
    [JsonPropertyName("season_number")] public int SeasonNumber { get; set; }
    [JsonPropertyName("name")] public string? Name { get; set; }
    [JsonPropertyName("cover")] public string? Cover { get; set; }
    [JsonPropertyName("cover_big")] public string? CoverBig { get; set; }
    [JsonPropertyName("air_date")] public string? AirDate { get; set; }
    [JsonPropertyName("episode_count")] public int EpisodeCount { get; set; }
}

public class XtreamEpisodeInfo
{
    /// <summary>
    /// Text, not a number; FavoriteService stores episode states under a string episode id of this
    /// kind.
    /// </summary>
    [JsonPropertyName("id")] public string? Id { get; set; }
    [JsonPropertyName("episode_num")] public int EpisodeNum { get; set; }
    [JsonPropertyName("title")] public string? Title { get; set; }
    [JsonPropertyName("container_extension")] public string? ContainerExtension { get; set; }
    /// <summary>
    /// Per-episode details share the movie and series shape.
    /// </summary>
    [JsonPropertyName("info")] public XtreamMediaInfo? Info { get; set; }
}
