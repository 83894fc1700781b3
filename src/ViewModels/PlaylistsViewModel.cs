/*
 * Exposes the user's playlists to a view and handles listing them, opening the add/edit page,
 * deleting one and choosing the default. Loading replaces the contents of the bound collection
 * with the service's result, raising IsLoading while it runs and putting any failure into
 * ErrorMessage. Deleting and setting a default first update the service, then write the default
 * playlist's id to settings, then clear the content view models resolved from the app's service
 * container.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using SyroNex.Models;
using SyroNex.Services;

namespace SyroNex.ViewModels;

public partial class PlaylistsViewModel : ObservableObject
{
    private readonly PlaylistService _playlistService;
    private readonly SettingsService _settingsService;
    private readonly NavigationService _navigationService;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _errorMessage;

    /// <summary>
    /// The same collection instance lives as long as the view model, and loads refill it in place,
    /// so bindings to it stay attached.
    /// </summary>
    public ObservableCollection<Playlist> Playlists { get; } = new();

    public PlaylistsViewModel(PlaylistService playlistService, SettingsService settingsService, NavigationService navigationService)
    {
        _playlistService = playlistService;
        _settingsService = settingsService;
        _navigationService = navigationService;
    }

    [RelayCommand]
    private async Task LoadPlaylistsAsync()
    {
        // ErrorMessage is cleared before each attempt so an old failure does not stay shown after
        // a successful load.
        IsLoading = true;
        ErrorMessage = null;
        try
        {
            var playlists = await _playlistService.GetAllPlaylistsAsync();
            // The list is cleared only after the fetch succeeds, so a failed load leaves the
            // previous items in place.
            Playlists.Clear();
            foreach (var playlist in playlists)
                Playlists.Add(playlist);
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Failed to load playlists: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void AddPlaylist() => _navigationService.NavigateTo(typeof(Views.AddPlaylistPage), null);

    [RelayCommand]
    private void EditPlaylist(Playlist playlist) => _navigationService.NavigateTo(typeof(Views.AddPlaylistPage), playlist);

    [RelayCommand]
    private async Task DeletePlaylistAsync(Playlist playlist)
    {
        // There is no catch here, so if this call throws, the item stays in the list and settings
        // are left unchanged.
        await _playlistService.DeletePlaylistAsync(playlist.Id);
        Playlists.Remove(playlist);

        // Store whichever playlist the service now reports as default
        var remaining = await _playlistService.GetDefaultPlaylistAsync();
        // When the service reports no default playlist, 0 is stored.
        _settingsService.DefaultPlaylistId = remaining?.Id ?? 0;

        // Clear cached data in LiveTV/VOD/Series ViewModels
        ClearAllViewModelCaches();
    }

    [RelayCommand]
    private async Task SetDefaultAsync(Playlist playlist)
    {
        await _playlistService.SetDefaultPlaylistAsync(playlist.Id);
        // Settings are written only after the service call completes without throwing.
        _settingsService.DefaultPlaylistId = playlist.Id;

        // Clear cached data so other ViewModels reload with the new playlist
        ClearAllViewModelCaches();

        // The reload brings in the default flags as the service now reports them.
        await LoadPlaylistsAsync();
    }

    /// <summary>
    /// Clears cached data in all content ViewModels so they reload fresh
    /// data when the user next navigates to them.
    /// </summary>
    private static void ClearAllViewModelCaches()
    {
        // If resolving a view model or clearing it throws, the error is swallowed and the view
        // models after it are not cleared.
        try
        {
            App.Services.GetRequiredService<LiveTvViewModel>().ClearData();
            App.Services.GetRequiredService<VodViewModel>().ClearData();
            App.Services.GetRequiredService<SeriesViewModel>().ClearData();
        }
        catch
        {
            // Clearing caches is best-effort
        }
    }
}
