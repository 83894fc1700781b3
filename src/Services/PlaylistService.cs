/*
 * Stores provider accounts, each method opening its own context. Lists come back ordered by Id, so
 * in insertion order. At most one default is kept by SetDefaultPlaylistAsync writing the flag on
 * every row in one update. DeletePlaylistAsync removes the playlist's favourites and watched rows
 * before the playlist itself, then picks a new default.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SyroNex.Models;

namespace SyroNex.Services;

public class PlaylistService
{
    private readonly string _dataFolder;

    public PlaylistService(string dataFolder)
    {
        _dataFolder = dataFolder;
    }

    public async Task<List<Playlist>> GetAllPlaylistsAsync()
    {
        using var db = new AppDbContext(_dataFolder);
        return await db.Playlists.AsNoTracking().OrderBy(p => p.Id).ToListAsync();
    }

    /// <summary>
    /// The playlist marked default, else the first one, else null.
    /// </summary>
    public async Task<Playlist?> GetDefaultPlaylistAsync()
    {
        using var db = new AppDbContext(_dataFolder);
        // True sorts before false and ties fall back to Id. With ids 1, 2 and 3 and only 3 marked,
        // 3 is returned; with none marked, 1 is.
        return await db.Playlists.AsNoTracking().OrderByDescending(p => p.IsDefault).ThenBy(p => p.Id).FirstOrDefaultAsync();
    }

    public async Task<Playlist> AddPlaylistAsync(Playlist playlist)
    {
        using var db = new AppDbContext(_dataFolder);
        db.Playlists.Add(playlist);
        // The generated Id is written back to the passed instance, which is then returned.
        await db.SaveChangesAsync();
        return playlist;
    }

    public async Task UpdatePlaylistAsync(Playlist playlist)
    {
        using var db = new AppDbContext(_dataFolder);
        // Update marks every property as changed, so the whole row is rewritten from the object.
        db.Playlists.Update(playlist);
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Removes the playlist with its favourites and watched states; the first playlist left becomes
    /// default when none is marked any more.
    /// </summary>
    public async Task DeletePlaylistAsync(int id)
    {
        using var db = new AppDbContext(_dataFolder);
        // Each delete runs straight in the database, so no rows are loaded and SaveChanges is not
        // needed.
        await db.Favorites.Where(f => f.PlaylistId == id).ExecuteDeleteAsync();
        await db.WatchedSeries.Where(w => w.PlaylistId == id).ExecuteDeleteAsync();
        await db.WatchedMovies.Where(w => w.PlaylistId == id).ExecuteDeleteAsync();
        await db.WatchedEpisodes.Where(w => w.PlaylistId == id).ExecuteDeleteAsync();
        await db.Playlists.Where(p => p.Id == id).ExecuteDeleteAsync();
        // After deleting default 1 from {1, 2, 3}, playlist 2 becomes default; with no rows left
        // the update changes nothing.
        if (!await db.Playlists.AnyAsync(p => p.IsDefault))
            await db.Playlists.OrderBy(p => p.Id).Take(1).ExecuteUpdateAsync(s => s.SetProperty(p => p.IsDefault, true));
    }

    public async Task SetDefaultPlaylistAsync(int id)
    {
        using var db = new AppDbContext(_dataFolder);
        // Writes true on the matching row and false on all others; an unknown id leaves no
        // default.
        await db.Playlists.ExecuteUpdateAsync(s => s.SetProperty(p => p.IsDefault, p => p.Id == id));
    }
}
