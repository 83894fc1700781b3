using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyroNex.Models;
using SyroNex.Services;
using SyroNex.Views;

namespace SyroNex.ViewModels;

public partial class MovieDetailsViewModel : ObservableObject
{
    private readonly XtreamApiService _xtreamApi;
    private readonly PlaylistService _playlistService;
    private readonly FavoriteService _favoriteService;
    private readonly NavigationService _navigationService;

    private Playlist? _currentPlaylist;

    [ObservableProperty]
    private Movie? _movie;

    [ObservableProperty]
    private bool _isFavorite;

    public MovieDetailsViewModel(
        XtreamApiService xtreamApi,
        PlaylistService playlistService,
        FavoriteService favoriteService,
        NavigationService navigationService)
    {
        _xtreamApi = xtreamApi;
        _playlistService = playlistService;
        _favoriteService = favoriteService;
        _navigationService = navigationService;
    }

    /// <summary>
    /// Fills the movie's details from get_vod_info and its favourite, watched and resume state from
    /// the database; a failure is logged and leaves what the movie already had.
    /// </summary>
    public async Task LoadMovieAsync(Movie movie)
    {
        Movie = movie;
        try
        {
            _currentPlaylist = await _playlistService.GetDefaultPlaylistAsync();
            if (_currentPlaylist == null) return;
            var pl = _currentPlaylist;

            IsFavorite = movie.IsFavorite = await _favoriteService.IsMovieFavoriteAsync(pl.Id, movie.StreamId);
            var state = await _favoriteService.GetMovieStateAsync(pl.Id, movie.StreamId);
            movie.IsWatched = state?.IsWatched ?? false;
            movie.ResumePosition = state?.ResumePosition ?? 0;
            movie.DurationMs = state?.Duration ?? 0;

            var info = await _xtreamApi.GetVodInfoAsync(pl.ServerUrl, pl.Username, pl.Password, movie.StreamId);
            if (info?.Info is { } details)
            {
                movie.Plot = details.Plot;
                movie.Cast = details.Cast;
                movie.Director = details.Director;
                movie.Genre = details.Genre;
                movie.ReleaseDate = details.ReleaseDate;
                movie.Duration = details.Duration;
                movie.Backdrop = details.BackdropPath?.FirstOrDefault();
                movie.YoutubeTrailer = details.YoutubeTrailer;
                movie.StreamIcon ??= details.MovieImage;
                if (movie.Rating == 0 && double.TryParse(details.Rating, NumberStyles.Float, CultureInfo.InvariantCulture, out var rating))
                    movie.Rating = rating;
                if (details.DurationSecs > 0)
                    movie.DurationMs = details.DurationSecs * 1000L;
            }
            // A movie opened from continue watching has no stream URL yet.
            movie.ContainerExtension = info?.MovieData?.ContainerExtension ?? movie.ContainerExtension;
            movie.StreamUrl ??= XtreamApiService.BuildMovieStreamUrl(pl.ServerUrl, pl.Username, pl.Password, movie.StreamId, movie.ContainerExtension ?? "mp4");
        }
        catch (Exception ex)
        {
            App.LogError("MovieDetailsViewModel.LoadMovie", ex);
        }
    }

    /// <summary>
    /// Stores the watched flag; marking watched clears the resume point, as the episode toggle does.
    /// </summary>
    public static async Task SetWatchedAsync(FavoriteService favoriteService, int playlistId, Movie movie, bool watched)
    {
        await favoriteService.SetMovieStateAsync(playlistId, movie.StreamId, movie.Name, movie.StreamIcon,
            watched, watched ? 0 : movie.ResumePosition, movie.DurationMs);
        movie.IsWatched = watched;
        if (watched) movie.ResumePosition = 0;
    }

    [RelayCommand]
    private void PlayMovie() => Play(Movie?.HasProgress == true ? Movie.ResumePosition : 0);

    [RelayCommand]
    private void PlayFromStart() => Play(0);

    private void Play(long resumePosition)
    {
        if (Movie?.StreamUrl == null) return;
        var parameters = new Dictionary<string, object>
        {
            { "url", Movie.StreamUrl },
            { "title", Movie.Name },
            { "isLive", false },
            { "streamId", Movie.StreamId },
            { "streamIcon", Movie.StreamIcon ?? "" },
            { "resumePosition", resumePosition }
        };
        _navigationService.NavigateTo(typeof(PlayerPage), parameters);
    }

    [RelayCommand]
    private async Task ToggleWatchedAsync()
    {
        if (_currentPlaylist == null || Movie == null) return;
        await SetWatchedAsync(_favoriteService, _currentPlaylist.Id, Movie, !Movie.IsWatched);
    }

    [RelayCommand]
    private async Task ToggleFavoriteAsync()
    {
        if (_currentPlaylist == null || Movie == null) return;
        IsFavorite = Movie.IsFavorite = await _favoriteService.ToggleMovieFavoriteAsync(_currentPlaylist.Id, Movie.StreamId, Movie.Name, Movie.StreamIcon);
    }

    [RelayCommand]
    private void GoBack()
    {
        _navigationService.GoBack();
    }
}
