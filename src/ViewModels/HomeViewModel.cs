using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyroNex.Models;
using SyroNex.Services;
using SyroNex.Views;

namespace SyroNex.ViewModels;

public partial class HomeViewModel : ObservableObject
{
    private const int RecentCount = 12;

    private readonly PlaylistService _playlistService;
    private readonly XtreamApiService _xtreamApi;
    private readonly FavoriteService _favoriteService;
    private readonly NavigationService _navigationService;

    [ObservableProperty]
    private string? _playlistInfo;

    [ObservableProperty]
    private string? _expirationInfo;

    /// <summary>
    /// Set when there is no playlist or the database cannot be read; HomePage then opens PlaylistsPage.
    /// </summary>
    [ObservableProperty]
    private string? _loadError;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasContinueWatching))]
    private List<ContinueItem> _continueWatching = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasRecentMovies))]
    private List<Movie> _recentMovies = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasRecentSeries))]
    private List<Series> _recentSeries = new();

    public bool HasContinueWatching => ContinueWatching.Count > 0;
    public bool HasRecentMovies => RecentMovies.Count > 0;
    public bool HasRecentSeries => RecentSeries.Count > 0;

    public HomeViewModel(
        PlaylistService playlistService,
        XtreamApiService xtreamApi,
        FavoriteService favoriteService,
        NavigationService navigationService)
    {
        _playlistService = playlistService;
        _xtreamApi = xtreamApi;
        _favoriteService = favoriteService;
        _navigationService = navigationService;
    }

    [RelayCommand]
    private async Task LoadDataAsync()
    {
        LoadError = null;
        Playlist? pl;
        try
        {
            pl = await _playlistService.GetDefaultPlaylistAsync();
            if (pl == null)
            {
                LoadError = "No playlist found. Add a playlist to start watching.";
                return;
            }
            ContinueWatching = await _favoriteService.GetContinueWatchingAsync(pl.Id);
        }
        catch (Exception ex)
        {
            LoadError = "Failed to read the database: " + ex.Message;
            App.LogError("HomeViewModel.LoadData", ex);
            return;
        }

        PlaylistInfo = pl.Name + " · " + pl.Description;
        if (pl.Type != "xtream") return;

        // The provider being unreachable leaves Home without expiry and recent items, not in error.
        try
        {
            var account = await _xtreamApi.AuthenticateAsync(pl.ServerUrl, pl.Username, pl.Password);
            var expires = account?.UserInfo?.GetExpirationDate();
            ExpirationInfo = expires != null ? $"Expires {expires:d}" : null;

            var movies = await _xtreamApi.GetVodStreamsAsync(pl.ServerUrl, pl.Username, pl.Password);
            RecentMovies = movies.OrderByDescending(m => m.Added).Take(RecentCount)
                .Select(m => VodViewModel.CreateMovie(m, pl)).ToList();

            var series = await _xtreamApi.GetSeriesAsync(pl.ServerUrl, pl.Username, pl.Password);
            RecentSeries = series.OrderByDescending(s => s.LastModified).Take(RecentCount)
                .Select(s => new Series
                {
                    SeriesId = s.SeriesId,
                    Name = s.Name ?? "Unknown",
                    Cover = s.Cover,
                    Plot = s.Plot,
                    Genre = s.Genre,
                    Rating = s.GetRatingValue(),
                    CategoryId = s.CategoryId,
                    LastModified = s.LastModified
                }).ToList();
        }
        catch (Exception ex)
        {
            App.LogError("HomeViewModel.LoadRecent", ex);
        }
    }

    [RelayCommand]
    private void NavigateToLiveTv() => _navigationService.NavigateTo(typeof(LiveTvPage));

    [RelayCommand]
    private void NavigateToMovies() => _navigationService.NavigateTo(typeof(VodPage));

    [RelayCommand]
    private void NavigateToSeries() => _navigationService.NavigateTo(typeof(SeriesPage));

    [RelayCommand]
    private void NavigateToPlaylists() => _navigationService.NavigateTo(typeof(PlaylistsPage));

    [RelayCommand]
    private void OpenMovie(Movie movie) => _navigationService.NavigateTo(typeof(MovieDetailsPage), movie);

    [RelayCommand]
    private void OpenSeries(Series series) => _navigationService.NavigateTo(typeof(SeriesDetailsPage), series);

    /// <summary>
    /// An episode plays on from its stored point; a movie opens its details, whose Resume button plays on.
    /// </summary>
    [RelayCommand]
    private void ResumeItem(ContinueItem item)
    {
        if (!item.IsEpisode)
        {
            _navigationService.NavigateTo(typeof(MovieDetailsPage),
                new Movie { StreamId = item.ItemId, Name = item.Title, StreamIcon = item.Cover });
            return;
        }
        if (item.StreamUrl == null) return;
        var parameters = new Dictionary<string, object>
        {
            { "url", item.StreamUrl },
            { "title", item.Title },
            { "isLive", false },
            { "seriesId", item.ItemId },
            { "episodeId", item.EpisodeId ?? "" },
            { "seasonNumber", item.SeasonNumber },
            { "episodeNumber", item.EpisodeNumber },
            { "episodeTitle", item.Title },
            { "episodeCover", item.Cover ?? "" },
            { "resumePosition", item.ResumePosition }
        };
        _navigationService.NavigateTo(typeof(PlayerPage), parameters);
    }
}
