/*
 * Services create a new context for each call, passing the data folder path. OnConfiguring points
 * SQLite at the file in that folder, and the five sets are the tables the services query.
 */
using System.IO;
using Microsoft.EntityFrameworkCore;
using SyroNex.Models;

namespace SyroNex.Services;

/// <summary>
/// The SQLite database (syronex.db) in the app's data folder.
/// </summary>
public class AppDbContext : DbContext
{
    private readonly string _dataFolder;

    public AppDbContext(string dataFolder)
    {
        _dataFolder = dataFolder;
    }

    /// <summary>
    /// Set&lt;T&gt;() is looked up on each access, so these properties hold no state of their own.
    /// </summary>
    public DbSet<Playlist> Playlists => Set<Playlist>();
    public DbSet<Favorite> Favorites => Set<Favorite>();
    public DbSet<WatchedSeries> WatchedSeries => Set<WatchedSeries>();
    public DbSet<WatchedMovie> WatchedMovies => Set<WatchedMovie>();
    public DbSet<WatchedEpisode> WatchedEpisodes => Set<WatchedEpisode>();

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) =>
        optionsBuilder.UseSqlite("Data Source=" + Path.Combine(_dataFolder, "syronex.db"));
}
