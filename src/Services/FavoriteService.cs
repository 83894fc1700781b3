/*
 * Each method opens its own AppDbContext, runs one query or one read-change-save, and disposes the
 * context, so nothing is cached between calls. Favourites of every kind share one table told apart
 * by ItemType, with ItemId as text. The channel, movie and series methods turn their ids into
 * invariant text and delegate to three private helpers. Movie and episode rows hold a watched
 * flag, a resume point and a UTC recency time, and GetContinueWatchingAsync merges both kinds.
 * Series watched marks are rows that exist or not.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SyroNex.Models;

namespace SyroNex.Services;

/// <summary>
/// Favourites, watched marks and resume points, each scoped to a playlist. Positions are milliseconds.
/// </summary>
public class FavoriteService
{
    /// <summary>
    /// The path handed to every new context.
    /// </summary>
    private readonly string _dataFolder;

    public FavoriteService(string dataFolder)
    {
        _dataFolder = dataFolder;
    }

    // Channels: keyed by Channel.Id.

    public async Task<HashSet<string>> GetFavoriteChannelIdsAsync(int playlistId) =>
        (await GetFavoriteIdsAsync(playlistId, "channel")).ToHashSet();

    /// <summary>
    /// Channel ids are already text (a stream id, or an M3U URL) and are stored unchanged.
    /// </summary>
    public Task<bool> ToggleChannelFavoriteAsync(int playlistId, string channelId, string name, string? icon) =>
        ToggleFavoriteAsync(playlistId, "channel", channelId, name, icon);

    // Movies: keyed by stream id.

    public async Task<HashSet<int>> GetFavoriteMovieIdsAsync(int playlistId) =>
        ToIntSet(await GetFavoriteIdsAsync(playlistId, "movie"));

    /// <summary>
    /// Writes and queries use the same invariant text, so 12 is always stored and matched as "12".
    /// </summary>
    public Task<bool> IsMovieFavoriteAsync(int playlistId, int streamId) =>
        IsFavoriteAsync(playlistId, "movie", streamId.ToString(CultureInfo.InvariantCulture));

    public Task<bool> ToggleMovieFavoriteAsync(int playlistId, int streamId, string name, string? icon) =>
        ToggleFavoriteAsync(playlistId, "movie", streamId.ToString(CultureInfo.InvariantCulture), name, icon);

    /// <summary>
    /// The dictionary relies on one row per playlist and stream, which SetMovieStateAsync keeps by
    /// updating a found row; a repeated StreamId would make ToDictionaryAsync throw.
    /// </summary>
    public async Task<Dictionary<int, WatchedMovie>> GetMovieStatesAsync(int playlistId)
    {
        using var db = new AppDbContext(_dataFolder);
        // No tracking: the returned rows are detached, and changing them saves nothing.
        return await db.WatchedMovies.AsNoTracking().Where(m => m.PlaylistId == playlistId).ToDictionaryAsync(m => m.StreamId);
    }

    public async Task<WatchedMovie?> GetMovieStateAsync(int playlistId, int streamId)
    {
        using var db = new AppDbContext(_dataFolder);
        return await db.WatchedMovies.AsNoTracking().FirstOrDefaultAsync(m => m.PlaylistId == playlistId && m.StreamId == streamId);
    }

    /// <summary>
    /// Stores the movie's watched flag, resume point and duration, and makes it the most recent.
    /// </summary>
    public async Task SetMovieStateAsync(int playlistId, int streamId, string name, string? icon, bool isWatched, long resumePosition, long duration)
    {
        using var db = new AppDbContext(_dataFolder);
        // A tracked query, so the assignments below are picked up by SaveChangesAsync.
        var row = await db.WatchedMovies.FirstOrDefaultAsync(m => m.PlaylistId == playlistId && m.StreamId == streamId);
        if (row == null)
            db.WatchedMovies.Add(row = new WatchedMovie { PlaylistId = playlistId, StreamId = streamId });
        row.Name = name;
        row.StreamIcon = icon;
        row.IsWatched = isWatched;
        row.ResumePosition = resumePosition;
        row.Duration = duration;
        // The UTC time GetContinueWatchingAsync sorts on, newest first.
        row.WatchedAt = DateTime.UtcNow;
        await db.SaveChangesAsync();
    }

    // Series: keyed by series id.

    public async Task<HashSet<int>> GetFavoriteSeriesIdsAsync(int playlistId) =>
        ToIntSet(await GetFavoriteIdsAsync(playlistId, "series"));

    public Task<bool> IsSeriesFavoriteAsync(int playlistId, int seriesId) =>
        IsFavoriteAsync(playlistId, "series", seriesId.ToString(CultureInfo.InvariantCulture));

    public Task<bool> ToggleSeriesFavoriteAsync(int playlistId, int seriesId, string name, string? cover) =>
        ToggleFavoriteAsync(playlistId, "series", seriesId.ToString(CultureInfo.InvariantCulture), name, cover);

    public async Task<HashSet<int>> GetWatchedSeriesIdsAsync(int playlistId)
    {
        using var db = new AppDbContext(_dataFolder);
        // A set, so repeated rows for one series count once.
        return (await db.WatchedSeries.Where(w => w.PlaylistId == playlistId).Select(w => w.SeriesId).ToListAsync()).ToHashSet();
    }

    /// <summary>
    /// Flips the series' watched mark and returns the new state.
    /// </summary>
    public async Task<bool> ToggleSeriesWatchedAsync(int playlistId, int seriesId)
    {
        using var db = new AppDbContext(_dataFolder);
        var row = await db.WatchedSeries.FirstOrDefaultAsync(w => w.PlaylistId == playlistId && w.SeriesId == seriesId);
        if (row != null)
            db.WatchedSeries.Remove(row);
        else
            db.WatchedSeries.Add(new WatchedSeries { PlaylistId = playlistId, SeriesId = seriesId });
        await db.SaveChangesAsync();
        // A missing row means one was just added, so true means the series is now watched and
        // false that the mark was removed.
        return row == null;
    }

    /// <summary>
    /// The series' episode states keyed by episode id.
    /// </summary>
    public async Task<Dictionary<string, WatchedEpisode>> GetEpisodeStatesAsync(int playlistId, int seriesId)
    {
        using var db = new AppDbContext(_dataFolder);
        return await db.WatchedEpisodes.AsNoTracking()
            .Where(e => e.PlaylistId == playlistId && e.SeriesId == seriesId)
            .ToDictionaryAsync(e => e.EpisodeId);
    }

    /// <summary>
    /// Stores an episode's watched flag and resume point and makes it the most recent. Title, stream
    /// URL and cover (what continue watching shows and plays) keep their stored values when null.
    /// </summary>
    public async Task SetEpisodeWatchedAsync(int playlistId, int seriesId, int seasonNumber, int episodeNumber,
        string episodeId, bool isWatched, long resumePosition, string? title = null, string? streamUrl = null, string? cover = null)
    {
        using var db = new AppDbContext(_dataFolder);
        // Season and episode numbers are not part of the lookup, so a later call overwrites them
        // on the same row.
        var row = await db.WatchedEpisodes.FirstOrDefaultAsync(e =>
            e.PlaylistId == playlistId && e.SeriesId == seriesId && e.EpisodeId == episodeId);
        if (row == null)
            db.WatchedEpisodes.Add(row = new WatchedEpisode { PlaylistId = playlistId, SeriesId = seriesId, EpisodeId = episodeId });
        row.SeasonNumber = seasonNumber;
        row.EpisodeNumber = episodeNumber;
        row.IsWatched = isWatched;
        row.ResumePosition = resumePosition;
        // Only null keeps the stored value. For example, a first call with "Pilot" and a later
        // call with null keeps "Pilot", while "" overwrites it.
        row.Title = title ?? row.Title;
        row.StreamUrl = streamUrl ?? row.StreamUrl;
        row.Cover = cover ?? row.Cover;
        row.WatchedAt = DateTime.UtcNow;
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Movies and episodes with a resume point that are not watched, newest first.
    /// </summary>
    public async Task<List<ContinueItem>> GetContinueWatchingAsync(int playlistId, int count = 20)
    {
        using var db = new AppDbContext(_dataFolder);
        // A resume point of 0 or a watched flag leaves the movie out.
        var movies = await db.WatchedMovies.AsNoTracking()
            .Where(m => m.PlaylistId == playlistId && !m.IsWatched && m.ResumePosition > 0)
            .Select(m => new ContinueItem
            {
                Title = m.Name, Cover = m.StreamIcon, ItemId = m.StreamId,
                ResumePosition = m.ResumePosition, WatchedAt = m.WatchedAt
            })
            .ToListAsync();
        var episodes = await db.WatchedEpisodes.AsNoTracking()
            .Where(e => e.PlaylistId == playlistId && !e.IsWatched && e.ResumePosition > 0)
            .Select(e => new ContinueItem
            {
                IsEpisode = true, Title = e.Title ?? "", Cover = e.Cover, ItemId = e.SeriesId,
                EpisodeId = e.EpisodeId, SeasonNumber = e.SeasonNumber, EpisodeNumber = e.EpisodeNumber,
                StreamUrl = e.StreamUrl, ResumePosition = e.ResumePosition, WatchedAt = e.WatchedAt
            })
            .ToListAsync();
        // Both lists are loaded whole and merged in memory. With 15 movies, 10 episodes and count
        // 20, the 5 oldest are dropped; a count of 0 gives an empty list.
        return movies.Concat(episodes).OrderByDescending(i => i.WatchedAt).Take(count).ToList();
    }

    private async Task<List<string>> GetFavoriteIdsAsync(int playlistId, string type)
    {
        using var db = new AppDbContext(_dataFolder);
        return await db.Favorites.Where(f => f.PlaylistId == playlistId && f.ItemType == type).Select(f => f.ItemId).ToListAsync();
    }

    private async Task<bool> IsFavoriteAsync(int playlistId, string type, string itemId)
    {
        using var db = new AppDbContext(_dataFolder);
        return await db.Favorites.AnyAsync(f => f.PlaylistId == playlistId && f.ItemType == type && f.ItemId == itemId);
    }

    /// <summary>
    /// Adds or removes the favourite and returns whether it is a favourite now.
    /// </summary>
    private async Task<bool> ToggleFavoriteAsync(int playlistId, string type, string itemId, string? name, string? icon)
    {
        using var db = new AppDbContext(_dataFolder);
        // Matches on playlist, type and id together, so the same id under "movie" and "series"
        // makes two separate favourites.
        var row = await db.Favorites.FirstOrDefaultAsync(f => f.PlaylistId == playlistId && f.ItemType == type && f.ItemId == itemId);
        if (row != null)
            db.Favorites.Remove(row);
        else
            db.Favorites.Add(new Favorite { PlaylistId = playlistId, ItemType = type, ItemId = itemId, Name = name, Icon = icon });
        await db.SaveChangesAsync();
        // True means the item was added, false that it was removed.
        return row == null;
    }

    /// <summary>
    /// Text that is not a number maps to 0, so {"12","abc","x"} gives {12, 0}.
    /// </summary>
    private static HashSet<int> ToIntSet(IEnumerable<string> ids) =>
        ids.Select(id => int.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0).ToHashSet();
}
