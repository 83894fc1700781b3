using System.Collections.ObjectModel;
using SyroNex.Models;
using SyroNex.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace SyroNex.ViewModels;

/// <summary>
/// The live channels of the default playlist: Xtream live streams, or the entries of an M3U playlist
/// grouped by their group title.
/// </summary>
public partial class LiveTvViewModel : ObservableObject
{
    private readonly XtreamApiService _xtreamApi;
    private readonly M3uService _m3uService;
    private readonly PlaylistService _playlistService;
    private readonly FavoriteService _favoriteService;
    private readonly NavigationService _navigationService;
    private Playlist? _currentPlaylist;
    private List<Channel> _allChannels = new();

    public bool IsDataLoaded => _allChannels.Count > 0;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private string _searchQuery = string.Empty;

    [ObservableProperty]
    private Category? _selectedCategory;

    [ObservableProperty]
    private string _countText = string.Empty;

    public ObservableCollection<Category> Categories { get; } = new();

    [ObservableProperty]
    private List<Channel> _filteredChannels = new();

    public LiveTvViewModel(
        XtreamApiService xtreamApi,
        M3uService m3uService,
        PlaylistService playlistService,
        FavoriteService favoriteService,
        NavigationService navigationService)
    {
        _xtreamApi = xtreamApi;
        _m3uService = m3uService;
        _playlistService = playlistService;
        _favoriteService = favoriteService;
        _navigationService = navigationService;
    }

    public void ClearData()
    {
        // First, so the change handlers below skip ApplyFilters while the rest is reset.
        _allChannels.Clear();
        _currentPlaylist = null;
        Categories.Clear();
        FilteredChannels = new List<Channel>();
        SelectedCategory = null;
        SearchQuery = string.Empty;
        ErrorMessage = null;
    }

    [RelayCommand]
    private async Task LoadDataAsync()
    {
        if (IsDataLoaded) return;
        IsLoading = true;
        ErrorMessage = null;
        try
        {
            _currentPlaylist = await _playlistService.GetDefaultPlaylistAsync();
            if (_currentPlaylist == null)
            {
                ErrorMessage = "No playlist found. Add one in Playlists.";
                return;
            }

            var pl = _currentPlaylist;
            List<(string Id, string Name)> categories;
            if (pl.Type == "m3u")
            {
                _allChannels = await _m3uService.LoadChannelsAsync(pl.M3uUrl ?? "");
                categories = _allChannels.Where(c => c.CategoryId != null).Select(c => c.CategoryId!).Distinct()
                    .Select(group => (group, group)).ToList();
            }
            else
            {
                var apiCategories = await _xtreamApi.GetLiveCategoriesAsync(pl.ServerUrl, pl.Username, pl.Password);
                var streams = await _xtreamApi.GetLiveStreamsAsync(pl.ServerUrl, pl.Username, pl.Password);
                _allChannels = streams.Select(s => new Channel
                {
                    Id = s.StreamId.ToString(),
                    Name = s.Name ?? "Unknown",
                    StreamIcon = s.StreamIcon,
                    CategoryId = s.CategoryId,
                    StreamUrl = XtreamApiService.BuildLiveStreamUrl(pl.ServerUrl, pl.Username, pl.Password, s.StreamId)
                }).ToList();
                categories = apiCategories.Select(c => (c.CategoryId ?? "", c.CategoryName ?? "Unknown")).ToList();
            }

            var favIds = await _favoriteService.GetFavoriteChannelIdsAsync(pl.Id);
            foreach (var channel in _allChannels)
                channel.IsFavorite = favIds.Contains(channel.Id);

            BuildCategories(categories);
            if (SelectedCategory == null || !Categories.Contains(SelectedCategory))
                SelectedCategory = Categories.FirstOrDefault();
            ApplyFilters();
        }
        catch (Exception ex)
        {
            ErrorMessage = "Failed to load channels: " + ex.Message;
            App.LogError("LiveTvViewModel.LoadData", ex);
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
            var favIds = await _favoriteService.GetFavoriteChannelIdsAsync(_currentPlaylist.Id);
            foreach (var channel in _allChannels)
                channel.IsFavorite = favIds.Contains(channel.Id);
            UpdateCounts();
            if (SelectedCategory?.IsFavorites == true) ApplyFilters();
        }
        catch (Exception ex)
        {
            App.LogError("LiveTvViewModel.RefreshStates", ex);
        }
    }

    private void BuildCategories(List<(string Id, string Name)> apiCategories)
    {
        var previous = SelectedCategory;
        Categories.Clear();
        Categories.Add(new Category { CategoryId = "all", CategoryName = "All Channels", Type = "live" });
        Categories.Add(new Category { CategoryId = "favorites", CategoryName = "Favorites", Type = "live" });

        var counts = _allChannels
            .Where(c => c.CategoryId != null)
            .GroupBy(c => c.CategoryId!)
            .ToDictionary(g => g.Key, g => g.Count());

        foreach (var (id, name) in apiCategories)
        {
            if (counts.TryGetValue(id, out var count) && count > 0)
                Categories.Add(new Category { CategoryId = id, CategoryName = name, Type = "live", Count = count });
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
                cat.Count = _allChannels.Count;
            else if (cat.IsFavorites)
                cat.Count = _allChannels.Count(c => c.IsFavorite);
        }
    }

    partial void OnSearchQueryChanged(string value) { if (IsDataLoaded) ApplyFilters(); }
    partial void OnSelectedCategoryChanged(Category? value) { if (IsDataLoaded) ApplyFilters(); }

    private void ApplyFilters()
    {
        IEnumerable<Channel> filtered = _allChannels;

        if (SelectedCategory != null && !SelectedCategory.IsAll)
        {
            if (SelectedCategory.IsFavorites)
                filtered = filtered.Where(c => c.IsFavorite);
            else
                filtered = filtered.Where(c => c.CategoryId == SelectedCategory.CategoryId);
        }

        if (!string.IsNullOrWhiteSpace(SearchQuery))
        {
            var query = SearchQuery.Trim();
            filtered = filtered.Where(c => c.Name.Contains(query, StringComparison.OrdinalIgnoreCase));
        }

        var list = filtered.ToList();
        FilteredChannels = list;
        CountText = list.Count == _allChannels.Count ? $"{list.Count} channels" : $"{list.Count} of {_allChannels.Count} channels";
    }

    [RelayCommand]
    private void PlayChannel(Channel channel)
    {
        var parameters = new Dictionary<string, object>
        {
            { "url", channel.StreamUrl },
            { "title", channel.Name },
            { "isLive", true }
        };
        _navigationService.NavigateTo(typeof(Views.PlayerPage), parameters);
    }

    [RelayCommand]
    private async Task ToggleFavoriteAsync(Channel? channel)
    {
        if (_currentPlaylist == null || channel == null) return;
        channel.IsFavorite = await _favoriteService.ToggleChannelFavoriteAsync(_currentPlaylist.Id, channel.Id, channel.Name, channel.StreamIcon);
        UpdateCounts();
        if (SelectedCategory?.IsFavorites == true) ApplyFilters();
    }
}
