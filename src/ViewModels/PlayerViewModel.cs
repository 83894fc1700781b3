using CommunityToolkit.Mvvm.ComponentModel;
using SyroNex.Services;

namespace SyroNex.ViewModels;

/// <summary>
/// What PlayerPage plays (from the parameters the catalogue view models pass) and where it saves the
/// point playback stopped.
/// </summary>
public partial class PlayerViewModel : ObservableObject
{
    private readonly PlaylistService _playlistService;
    private readonly FavoriteService _favoriteService;
    private IDictionary<string, object> _parameters = new Dictionary<string, object>();

    public PlayerViewModel(PlaylistService playlistService, FavoriteService favoriteService)
    {
        _playlistService = playlistService;
        _favoriteService = favoriteService;
    }

    public string Url => Get<string>("url") ?? "";
    public string Title => Get<string>("title") ?? "";
    public bool IsLive => Get<bool>("isLive");
    /// <summary>
    /// Milliseconds.
    /// </summary>
    public long ResumePosition => Get<long>("resumePosition");

    public void Load(IDictionary<string, object> parameters) => _parameters = parameters;

    private T? Get<T>(string key) => _parameters.TryGetValue(key, out var value) && value is T typed ? typed : default;

    /// <summary>
    /// Saves the position and duration (milliseconds) of a movie or an episode for the default playlist;
    /// ended marks it watched with resume point 0. Live channels and a stream that never started are not saved.
    /// </summary>
    public async Task SaveProgressAsync(long position, long duration, bool ended)
    {
        if (IsLive || (position <= 0 && !ended)) return;
        try
        {
            var playlist = await _playlistService.GetDefaultPlaylistAsync();
            if (playlist == null) return;
            var resume = ended ? 0 : position;
            if (_parameters.ContainsKey("episodeId"))
                await _favoriteService.SetEpisodeWatchedAsync(playlist.Id, Get<int>("seriesId"), Get<int>("seasonNumber"),
                    Get<int>("episodeNumber"), Get<string>("episodeId")!, ended, resume,
                    Get<string>("episodeTitle"), Url, Get<string>("episodeCover"));
            else if (_parameters.ContainsKey("streamId"))
                await _favoriteService.SetMovieStateAsync(playlist.Id, Get<int>("streamId"), Title, Get<string>("streamIcon"),
                    ended, resume, duration);
        }
        catch (Exception ex)
        {
            App.LogError("PlayerViewModel.SaveProgress", ex);
        }
    }
}
