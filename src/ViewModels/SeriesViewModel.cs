/*
 * Loads the series of the default Xtream Codes playlist, marks each one as favorite or watched,
 * and exposes a filtered, sorted list for a page. ForceLoadDataAsync fetches categories and
 * series, builds the master list in _allSeries, rebuilds Categories, and then runs ApplyFilters.
 * After that, any change to the search text, category or sort order reruns ApplyFilters.
 * RefreshStatesAsync and the toggle commands change the flags on the same Series objects and
 * recount. ClearData resets everything, so the next LoadDataAsync fetches again.
 */
using System.Collections.ObjectModel;
using SyroNex.Models;
using SyroNex.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace SyroNex.ViewModels;

public partial class SeriesViewModel : ObservableObject
{
    private readonly XtreamApiService _xtreamApi;
    private readonly PlaylistService _playlistService;
    private readonly FavoriteService _favoriteService;
    private readonly SettingsService _settingsService;
    private readonly NavigationService _navigationService;
    private Playlist? _currentPlaylist;
    /// <summary>
    /// This is the unfiltered master list. IsDataLoaded depends on its count, so a playlist with
    /// zero series counts as not loaded and LoadDataAsync fetches again each time.
    /// </summary>
    private List<Series> _allSeries = new();

    public bool IsDataLoaded => _allSeries.Count > 0;
    public Playlist? CurrentPlaylist => _currentPlaylist;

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
    private List<Series> _filteredSeries = new();

    public SeriesViewModel(
        XtreamApiService xtreamApi,
        PlaylistService playlistService,
        FavoriteService favoriteService,
        SettingsService settingsService,
        NavigationService navigationService)
    {
        _xtreamApi = xtreamApi;
        _playlistService = playlistService;
        _favoriteService = favoriteService;
        _settingsService = settingsService;
        _navigationService = navigationService;
    }

    public void ClearData()
    {
        _allSeries.Clear();
        _currentPlaylist = null;
        Categories.Clear();
        // Assigning a new list raises the property change. Clearing the existing list would not
        // notify the bound view.
        FilteredSeries = new List<Series>();
        // These setters fire the change handlers, but the handlers do nothing because _allSeries
        // was already emptied above. Keep that order.
        SelectedCategory = null;
        SearchQuery = string.Empty;
        ErrorMessage = null;
    }

    [RelayCommand]
    private async Task LoadDataAsync()
    {
        if (IsDataLoaded) return;
        await ForceLoadDataAsync();
    }

    public async Task ForceLoadDataAsync()
    {
        IsLoading = true;
        ErrorMessage = null;
        try
        {
            _currentPlaylist = await _playlistService.GetDefaultPlaylistAsync();
            // Only "xtream" playlists are supported. Returning here still runs the finally block,
            // and _currentPlaylist stays set even on this error path.
            if (_currentPlaylist == null || _currentPlaylist.Type != "xtream")
            {
                ErrorMessage = "Series need an Xtream Codes playlist. Current playlist type: " + (_currentPlaylist?.Type ?? "none");
                return;
            }

            var pl = _currentPlaylist;
            var apiCategories = await _xtreamApi.GetSeriesCategoriesAsync(pl.ServerUrl, pl.Username, pl.Password);
            var streams = await _xtreamApi.GetSeriesAsync(pl.ServerUrl, pl.Username, pl.Password);
            var favIds = await _favoriteService.GetFavoriteSeriesIdsAsync(pl.Id);
            var watched = await _favoriteService.GetWatchedSeriesIdsAsync(pl.Id);

            // ToDictionary throws on a duplicate category id, which ends in the catch below as a
            // load failure.
            var categoryNames = apiCategories
                .Where(c => c.CategoryId != null)
                .ToDictionary(c => c.CategoryId!, c => c.CategoryName ?? "Unknown");

            _allSeries = streams.Select(s =>
            {
                // CategoryName stays null when the series has no category id or its id is not
                // among the fetched categories. Backdrop takes only the first backdrop path, or
                // null.
                var series = new Series
                {
                    SeriesId = s.SeriesId,
                    Name = s.Name ?? "Unknown",
                    Cover = s.Cover,
                    Plot = s.Plot,
                    Cast = s.Cast,
                    Director = s.Director,
                    Genre = s.Genre,
                    ReleaseDate = s.ReleaseDate,
                    Rating = s.GetRatingValue(),
                    CategoryId = s.CategoryId,
                    CategoryName = s.CategoryId != null && categoryNames.TryGetValue(s.CategoryId, out var name) ? name : null,
                    LastModified = s.LastModified,
                    Backdrop = s.BackdropPath?.FirstOrDefault(),
                    YoutubeTrailer = s.YoutubeTrailer,
                    IsFavorite = favIds.Contains(s.SeriesId),
                    IsWatched = watched.Contains(s.SeriesId)
                };
                return series;
            }).ToList();

            // Null category ids become "" here. Because counts only include series with a non-null
            // CategoryId, such a category is kept only if some series has the category id "".
            BuildCategories(apiCategories.Select(c => (c.CategoryId ?? "", c.CategoryName ?? "Unknown")).ToList());

            // BuildCategories already tries to restore the previous selection by id. This falls
            // back to the first entry, "All Series", on a first load or when that category
            // vanished. Setting it can already trigger ApplyFilters through the change handler.
            if (SelectedCategory == null || !Categories.Contains(SelectedCategory))
                SelectedCategory = Categories.FirstOrDefault();

            // Runs filtering even when the selection did not change, so the handler never fired.
            ApplyFilters();
        }
        catch (Exception ex)
        {
            ErrorMessage = "Failed to load series: " + ex.Message;
            App.LogError("SeriesViewModel.ForceLoadData", ex);
        }
        finally
        {
            IsLoading = false;
        }
    }

    public async Task RefreshStatesAsync()
    {
        if (_currentPlaylist == null || !IsDataLoaded) return;
        try
        {
            var favIds = await _favoriteService.GetFavoriteSeriesIdsAsync(_currentPlaylist.Id);
            var watched = await _favoriteService.GetWatchedSeriesIdsAsync(_currentPlaylist.Id);
            foreach (var s in _allSeries)
            {
                s.IsFavorite = favIds.Contains(s.SeriesId);
                s.IsWatched = watched.Contains(s.SeriesId);
            }
            UpdateCounts();
            // Only the Favorites view depends on the flags for membership. The other views show
            // the same Series objects, whose flags were updated in place.
            if (SelectedCategory?.IsFavorites == true) ApplyFilters();
        }
        catch (Exception ex)
        {
            App.LogError("SeriesViewModel.RefreshStates", ex);
        }
    }

    private void BuildCategories(List<(string Id, string Name)> apiCategories)
    {
        var previous = SelectedCategory;
        Categories.Clear();
        Categories.Add(new Category { CategoryId = "all", CategoryName = "All Series", Type = "series" });
        Categories.Add(new Category { CategoryId = "favorites", CategoryName = "Favorites", Type = "series" });

        // Counts series per category id so that categories without series can be dropped. For
        // example, if the API lists ids "1" and "2" but every series uses "1", only "1" is added
        // after the two fixed entries.
        var counts = _allSeries
            .Where(s => s.CategoryId != null)
            .GroupBy(s => s.CategoryId!)
            .ToDictionary(g => g.Key, g => g.Count());

        foreach (var (id, name) in apiCategories)
        {
            if (counts.TryGetValue(id, out var count) && count > 0)
            {
                Categories.Add(new Category
                {
                    CategoryId = id,
                    CategoryName = name,
                    Type = "series",
                    Count = count
                });
            }
        }

        UpdateCounts();
        // Categories.Clear left SelectedCategory pointing at an old object. This re-points it to
        // the new entry with the same id, or to null if that id is gone.
        if (previous != null)
            SelectedCategory = Categories.FirstOrDefault(c => c.CategoryId == previous.CategoryId);
    }

    private void UpdateCounts()
    {
        foreach (var cat in Categories)
        {
            // Only the two fixed entries are recounted here. API categories keep the count set in
            // BuildCategories.
            if (cat.IsAll)
                cat.Count = _allSeries.Count;
            else if (cat.IsFavorites)
                cat.Count = _allSeries.Count(s => s.IsFavorite);
        }
    }

    /// <summary>
    /// Before data is loaded these changes are only stored. ForceLoadDataAsync applies them once
    /// the list is built.
    /// </summary>
    partial void OnSearchQueryChanged(string value) { if (IsDataLoaded) ApplyFilters(); }
    partial void OnSelectedCategoryChanged(Category? value) { if (IsDataLoaded) ApplyFilters(); }
    partial void OnSelectedSortOrderChanged(string value) { if (IsDataLoaded) ApplyFilters(); }

    private void ApplyFilters()
    {
        IEnumerable<Series> filtered = _allSeries;

        // A null selection behaves like "All Series".
        if (SelectedCategory != null && !SelectedCategory.IsAll)
        {
            if (SelectedCategory.IsFavorites)
                filtered = filtered.Where(s => s.IsFavorite);
            else
                filtered = filtered.Where(s => s.CategoryId == SelectedCategory.CategoryId);
        }

        if (!string.IsNullOrWhiteSpace(SearchQuery))
        {
            var query = SearchQuery.Trim();
            // The query is trimmed and matched case-insensitively anywhere in the name. For
            // example, " lost " matches "The Lost Room".
            filtered = filtered.Where(s => s.Name.Contains(query, StringComparison.OrdinalIgnoreCase));
        }

        // Any value not listed, including the default "added_desc", sorts by LastModified, newest
        // first.
        filtered = SelectedSortOrder switch
        {
            "name_asc" => filtered.OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase),
            "name_desc" => filtered.OrderByDescending(s => s.Name, StringComparer.CurrentCultureIgnoreCase),
            "rating_desc" => filtered.OrderByDescending(s => s.Rating),
            "rating_asc" => filtered.OrderBy(s => s.Rating),
            _ => filtered.OrderByDescending(s => s.LastModified)
        };

        var list = filtered.ToList();
        FilteredSeries = list;
        // For example, 40 matches out of 120 gives "40 of 120 series". When the filter keeps every
        // series, it shows just "120 series".
        CountText = list.Count == _allSeries.Count ? $"{list.Count} series" : $"{list.Count} of {_allSeries.Count} series";
    }

    [RelayCommand]
    private void OpenSeriesDetails(Series series)
    {
        // Passes the Series object itself as the navigation parameter.
        _navigationService.NavigateTo(typeof(Views.SeriesDetailsPage), series);
    }

    [RelayCommand]
    private async Task ToggleFavoriteAsync(Series? series)
    {
        if (_currentPlaylist == null || series == null) return;
        await _favoriteService.ToggleSeriesFavoriteAsync(_currentPlaylist.Id, series.SeriesId, series.Name, series.Cover);
        // The flag is flipped locally instead of taken from the service. ToggleWatchedAsync below
        // uses the returned state instead.
        series.IsFavorite = !series.IsFavorite;
        UpdateCounts();
        if (SelectedCategory?.IsFavorites == true) ApplyFilters();
    }

    [RelayCommand]
    private async Task ToggleWatchedAsync(Series? series)
    {
        if (_currentPlaylist == null || series == null) return;
        // The watched flag affects neither the filters nor the counts, so nothing is refreshed
        // afterwards.
        series.IsWatched = await _favoriteService.ToggleSeriesWatchedAsync(_currentPlaylist.Id, series.SeriesId);
    }
}
