using System.Collections.ObjectModel;
using SyroNex.Models;
using SyroNex.Models.Api;
using SyroNex.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace SyroNex.ViewModels;

/// <summary>
/// The movie catalogue of the default Xtream playlist: categories, search, sort, and each movie's
/// favourite, watched and resume state.
/// </summary>
public partial class VodViewModel : ObservableObject
{
    private readonly XtreamApiService _xtreamApi;
    private readonly PlaylistService _playlistService;
    private readonly FavoriteService _favoriteService;
    private readonly NavigationService _navigationService;
    private Playlist? _currentPlaylist;
    private List<Movie> _allMovies = new();

    public bool IsDataLoaded => _allMovies.Count > 0;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private string _searchQuery = string.Empty;

    [ObservableProperty]
    private Category? _selectedCategory;

    [ObservableProperty]
    private string _selectedSortOrder = "added_desc";

    [ObservableProperty]
    private string _countText = string.Empty;

    public ObservableCollection<Category> Categories { get; } = new();

    [ObservableProperty]
    private List<Movie> _filteredMovies = new();

    public VodViewModel(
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
    /// A movie of the playlist's catalogue, with the stream URL its container extension gives.
    /// </summary>
    public static Movie CreateMovie(XtreamVodStream s, Playlist pl) => new()
    {
        StreamId = s.StreamId,
        Num = s.Num,
        Name = s.Name ?? "Unknown",
        StreamIcon = s.StreamIcon,
        CategoryId = s.CategoryId,
        ContainerExtension = s.ContainerExtension,
        Rating = s.GetRatingValue(),
        Rating5Based = s.Rating5Based,
        Added = s.Added,
        StreamUrl = XtreamApiService.BuildMovieStreamUrl(pl.ServerUrl, pl.Username, pl.Password, s.StreamId, s.ContainerExtension ?? "mp4")
    };

    public void ClearData()
    {
        // First, so the change handlers below skip ApplyFilters while the rest is reset.
        _allMovies.Clear();
        _currentPlaylist = null;
        Categories.Clear();
        FilteredMovies = new List<Movie>();
        SelectedCategory = null;
        SearchQuery = string.Empty;
        ErrorMessage = null;
    }

    public async Task ForceLoadDataAsync()
    {
        IsLoading = true;
        ErrorMessage = null;
        try
        {
            _currentPlaylist = await _playlistService.GetDefaultPlaylistAsync();
            if (_currentPlaylist == null || _currentPlaylist.Type != "xtream")
            {
                ErrorMessage = "Movies need an Xtream Codes playlist. Current playlist type: " + (_currentPlaylist?.Type ?? "none");
                return;
            }

            var pl = _currentPlaylist;
            var apiCategories = await _xtreamApi.GetVodCategoriesAsync(pl.ServerUrl, pl.Username, pl.Password);
            var streams = await _xtreamApi.GetVodStreamsAsync(pl.ServerUrl, pl.Username, pl.Password);
            var favIds = await _favoriteService.GetFavoriteMovieIdsAsync(pl.Id);
            var states = await _favoriteService.GetMovieStatesAsync(pl.Id);

            var categoryNames = apiCategories
                .Where(c => c.CategoryId != null)
                .ToDictionary(c => c.CategoryId!, c => c.CategoryName ?? "Unknown");

            _allMovies = streams.Select(s =>
            {
                var movie = CreateMovie(s, pl);
                movie.CategoryName = s.CategoryId != null && categoryNames.TryGetValue(s.CategoryId, out var name) ? name : null;
                movie.IsFavorite = favIds.Contains(s.StreamId);
                ApplyState(movie, states);
                return movie;
            }).ToList();

            BuildCategories(apiCategories.Select(c => (c.CategoryId ?? "", c.CategoryName ?? "Unknown")).ToList());
            if (SelectedCategory == null || !Categories.Contains(SelectedCategory))
                SelectedCategory = Categories.FirstOrDefault();
            ApplyFilters();
        }
        catch (Exception ex)
        {
            ErrorMessage = "Failed to load movies: " + ex.Message;
            App.LogError("VodViewModel.ForceLoadData", ex);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Reads favourites and watched/resume states again, e.g. after the player or the details page
    /// changed them.
    /// </summary>
    public async Task RefreshStatesAsync()
    {
        if (_currentPlaylist == null || !IsDataLoaded) return;
        try
        {
            var favIds = await _favoriteService.GetFavoriteMovieIdsAsync(_currentPlaylist.Id);
            var states = await _favoriteService.GetMovieStatesAsync(_currentPlaylist.Id);
            foreach (var m in _allMovies)
            {
                m.IsFavorite = favIds.Contains(m.StreamId);
                ApplyState(m, states);
            }
            UpdateCounts();
            if (SelectedCategory?.IsFavorites == true) ApplyFilters();
        }
        catch (Exception ex)
        {
            App.LogError("VodViewModel.RefreshStates", ex);
        }
    }

    private static void ApplyState(Movie movie, Dictionary<int, WatchedMovie> states)
    {
        states.TryGetValue(movie.StreamId, out var state);
        movie.IsWatched = state?.IsWatched ?? false;
        movie.ResumePosition = state?.ResumePosition ?? 0;
        movie.DurationMs = state?.Duration ?? 0;
    }

    private void BuildCategories(List<(string Id, string Name)> apiCategories)
    {
        var previous = SelectedCategory;
        Categories.Clear();
        Categories.Add(new Category { CategoryId = "all", CategoryName = "All Movies", Type = "movie" });
        Categories.Add(new Category { CategoryId = "favorites", CategoryName = "Favorites", Type = "movie" });

        var counts = _allMovies
            .Where(m => m.CategoryId != null)
            .GroupBy(m => m.CategoryId!)
            .ToDictionary(g => g.Key, g => g.Count());

        foreach (var (id, name) in apiCategories)
        {
            if (counts.TryGetValue(id, out var count) && count > 0)
                Categories.Add(new Category { CategoryId = id, CategoryName = name, Type = "movie", Count = count });
        }

        UpdateCounts();
        if (previous != null)
            SelectedCategory = Categories.FirstOrDefault(c => c.CategoryId == previous.CategoryId);
    }

    private void UpdateCounts()
    {
        foreach (var cat in Categories)
        {
            if (cat.IsAll)
                cat.Count = _allMovies.Count;
            else if (cat.IsFavorites)
                cat.Count = _allMovies.Count(m => m.IsFavorite);
        }
    }

    partial void OnSearchQueryChanged(string value) { if (IsDataLoaded) ApplyFilters(); }
    partial void OnSelectedCategoryChanged(Category? value) { if (IsDataLoaded) ApplyFilters(); }
    partial void OnSelectedSortOrderChanged(string value) { if (IsDataLoaded) ApplyFilters(); }

    private void ApplyFilters()
    {
        IEnumerable<Movie> filtered = _allMovies;

        if (SelectedCategory != null && !SelectedCategory.IsAll)
        {
            if (SelectedCategory.IsFavorites)
                filtered = filtered.Where(m => m.IsFavorite);
            else
                filtered = filtered.Where(m => m.CategoryId == SelectedCategory.CategoryId);
        }

        if (!string.IsNullOrWhiteSpace(SearchQuery))
        {
            var query = SearchQuery.Trim();
            filtered = filtered.Where(m => m.Name.Contains(query, StringComparison.OrdinalIgnoreCase));
        }

        // "added_desc" and unknown keys sort the newest Added first.
        filtered = SelectedSortOrder switch
        {
            "name_asc" => filtered.OrderBy(m => m.Name, StringComparer.CurrentCultureIgnoreCase),
            "name_desc" => filtered.OrderByDescending(m => m.Name, StringComparer.CurrentCultureIgnoreCase),
            "rating_desc" => filtered.OrderByDescending(m => m.Rating),
            "rating_asc" => filtered.OrderBy(m => m.Rating),
            _ => filtered.OrderByDescending(m => m.Added)
        };

        var list = filtered.ToList();
        FilteredMovies = list;
        CountText = list.Count == _allMovies.Count ? $"{list.Count} movies" : $"{list.Count} of {_allMovies.Count} movies";
    }

    [RelayCommand]
    private void OpenMovieDetails(Movie movie)
    {
        _navigationService.NavigateTo(typeof(Views.MovieDetailsPage), movie);
    }

    [RelayCommand]
    private async Task ToggleFavoriteAsync(Movie? movie)
    {
        if (_currentPlaylist == null || movie == null) return;
        movie.IsFavorite = await _favoriteService.ToggleMovieFavoriteAsync(_currentPlaylist.Id, movie.StreamId, movie.Name, movie.StreamIcon);
        UpdateCounts();
        if (SelectedCategory?.IsFavorites == true) ApplyFilters();
    }

    [RelayCommand]
    private async Task ToggleWatchedAsync(Movie? movie)
    {
        if (_currentPlaylist == null || movie == null) return;
        await MovieDetailsViewModel.SetWatchedAsync(_favoriteService, _currentPlaylist.Id, movie, !movie.IsWatched);
    }
}
