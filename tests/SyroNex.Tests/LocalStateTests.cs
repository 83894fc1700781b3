/*
 * Tests the services that keep local state, each against a fresh database in a temporary folder
 * that is created for the test and deleted in Dispose. The cases cover how the default playlist is
 * handed on, favorites and watched series kept per playlist, the continue-watching list built from
 * saved resume points, and settings read back by a new service instance.
 */
using SyroNex.Models;
using SyroNex.Services;

namespace SyroNex.Tests;

public sealed class LocalStateTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance of the class for each test, so every test gets its own folder
    /// and database.
    /// </summary>
    private readonly DataFolder _folder = new();

    public void Dispose() => _folder.Dispose();

    [Fact]
    public async Task Playlists_DefaultMovesToTheFirstWhenTheDefaultIsDeleted()
    {
        var service = new PlaylistService(_folder.Path);
        var first = await service.AddPlaylistAsync(new Playlist { Name = "A", Type = "m3u", M3uUrl = "http://h/a.m3u" });
        // B is added as the default, then A is made default in its place. The assert reads true,
        // false in the order GetAllPlaylistsAsync returns them, so only one stays default.
        var second = await service.AddPlaylistAsync(new Playlist { Name = "B", ServerUrl = "http://h", IsDefault = true });
        await service.SetDefaultPlaylistAsync(first.Id);
        Assert.Equal(new[] { true, false }, (await service.GetAllPlaylistsAsync()).Select(p => p.IsDefault));

        first.Name = "A2";
        await service.UpdatePlaylistAsync(first);
        // Deleting the default playlist hands the default to the one that remains. Once none
        // remain, GetDefaultPlaylistAsync gives null.
        await service.DeletePlaylistAsync(first.Id);

        Assert.Equal(second.Id, (await service.GetDefaultPlaylistAsync())!.Id);
        Assert.True(Assert.Single(await service.GetAllPlaylistsAsync()).IsDefault);
        await service.DeletePlaylistAsync(second.Id);
        Assert.Null(await service.GetDefaultPlaylistAsync());
    }

    [Fact]
    public async Task Favorites_ToggleOnAndOffPerPlaylistAndGoWithTheirPlaylist()
    {
        var favorites = new FavoriteService(_folder.Path);
        var playlists = new PlaylistService(_folder.Path);
        var playlist = await playlists.AddPlaylistAsync(new Playlist { Name = "A" });

        // Each toggle returns the new state: true when an item is added, false when it is removed,
        // as the second toggle of movie 201 shows.
        Assert.True(await favorites.ToggleSeriesFavoriteAsync(playlist.Id, 301, "S", null));
        Assert.True(await favorites.ToggleMovieFavoriteAsync(playlist.Id, 201, "M", null));
        Assert.True(await favorites.ToggleChannelFavoriteAsync(playlist.Id, "http://h/1.ts", "C", null));
        Assert.False(await favorites.ToggleMovieFavoriteAsync(playlist.Id, 201, "M", null));
        // Watched series are kept apart from favorites: 302 is watched but no favorite, and
        // favorite 301 is not watched.
        Assert.True(await favorites.ToggleSeriesWatchedAsync(playlist.Id, 302));

        Assert.Equal(new[] { 301 }, await favorites.GetFavoriteSeriesIdsAsync(playlist.Id));
        Assert.True(await favorites.IsSeriesFavoriteAsync(playlist.Id, 301));
        // Favorites are scoped by playlist id, so the next id sees none of them.
        Assert.False(await favorites.IsSeriesFavoriteAsync(playlist.Id + 1, 301));
        Assert.Empty(await favorites.GetFavoriteMovieIdsAsync(playlist.Id));
        Assert.Equal(new[] { "http://h/1.ts" }, await favorites.GetFavoriteChannelIdsAsync(playlist.Id));
        Assert.Equal(new[] { 302 }, await favorites.GetWatchedSeriesIdsAsync(playlist.Id));

        // Deleting the playlist also removes its favorite and watched rows.
        await playlists.DeletePlaylistAsync(playlist.Id);
        Assert.Empty(await favorites.GetFavoriteSeriesIdsAsync(playlist.Id));
        Assert.Empty(await favorites.GetWatchedSeriesIdsAsync(playlist.Id));
    }

    [Fact]
    public async Task ContinueWatching_ListsUnwatchedResumePointsNewestFirst()
    {
        var favorites = new FavoriteService(_folder.Path);
        await favorites.SetEpisodeWatchedAsync(1, 301, 1, 2, "3012", false, 60_000, "Lighthouse - S01E02", "http://h/3012.mkv", "c.png");
        await favorites.SetMovieStateAsync(1, 201, "Night Runner", null, false, 90_000, 6_120_000);
        // Movie 202 is saved as watched, so it should stay out of continue watching. Movie 201, at
        // 90000 of 6120000 ms, stays in.
        await favorites.SetMovieStateAsync(1, 202, "Iron Harbor", null, true, 0, 6_900_000);
        // A later save without title, URL or cover keeps them and makes the episode the newest.
        await favorites.SetEpisodeWatchedAsync(1, 301, 1, 2, "3012", false, 120_000);

        // Expected order: the episode saved last comes first, then Night Runner; Iron Harbor is
        // left out as watched.
        var items = await favorites.GetContinueWatchingAsync(1);

        Assert.Equal(new[] { "Lighthouse - S01E02", "Night Runner" }, items.Select(i => i.Title));
        Assert.Equal((true, 301, "3012", 120_000L, "http://h/3012.mkv"),
            (items[0].IsEpisode, items[0].ItemId, items[0].EpisodeId, items[0].ResumePosition, items[0].StreamUrl));
        Assert.Equal(6_120_000, (await favorites.GetMovieStateAsync(1, 201))!.Duration);
        Assert.True((await favorites.GetMovieStatesAsync(1))[202].IsWatched);

        // Marking the episode watched at position 0 removes it from continue watching, leaving
        // only Night Runner.
        await favorites.SetEpisodeWatchedAsync(1, 301, 1, 2, "3012", true, 0);
        var state = (await favorites.GetEpisodeStatesAsync(1, 301))["3012"];
        Assert.True(state.IsWatched);
        Assert.Equal("Night Runner", Assert.Single(await favorites.GetContinueWatchingAsync(1)).Title);
    }

    [Fact]
    public void Settings_AreKeptAcrossInstances()
    {
        var settings = new SettingsService(_folder.Path);
        // On a fresh folder the defaults are en-US, a buffer of 5000 and hardware acceleration on.
        Assert.Equal(("en-US", 5000, true), (settings.Language, settings.BufferSize, settings.HardwareAcceleration));

        settings.Language = "de";
        settings.BufferSize = 12000;
        settings.HardwareAcceleration = false;
        settings.DefaultPlaylistId = 7;

        // A second instance on the same folder reads what the first wrote, so the settings are
        // stored rather than kept in memory.
        var again = new SettingsService(_folder.Path);
        Assert.Equal(("de", 12000, false, 7), (again.Language, again.BufferSize, again.HardwareAcceleration, again.DefaultPlaylistId));
    }
}
