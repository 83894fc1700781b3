/*
 * Loads one series' seasons and episodes from an Xtream Codes server for the default playlist,
 * merges the stored watched and resume states, and exposes commands to play an episode, mark
 * episodes watched, toggle the favorite and navigate back. LoadSeriesAsync must run first: it sets
 * the playlist, the Series and the Seasons that every command reads, and each command returns
 * early while these are null. Every Season holds all of its episodes, while Episodes mirrors only
 * the selected season. The stored episode states are fetched at most once per load and shared by
 * all seasons.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyroNex.Models;
using SyroNex.Models.Api;
using SyroNex.Services;
using SyroNex.Views;

namespace SyroNex.ViewModels
{
    public partial class SeriesDetailsViewModel : ObservableObject
    {
        private readonly XtreamApiService _xtreamApi;
        private readonly PlaylistService _playlistService;
        private readonly FavoriteService _favoriteService;
        private readonly NavigationService _navigationService;

        /// <summary>
        /// Set by LoadSeriesAsync and reused to build stream URLs and to key stored states and
        /// favorites by playlist Id.
        /// </summary>
        private Playlist? _currentPlaylist;

        [ObservableProperty]
        private bool _isLoading;

        [ObservableProperty]
        private Series? _series;

        [ObservableProperty]
        private string? _errorMessage;

        [ObservableProperty]
        private bool _isFavorite;

        public ObservableCollection<Season> Seasons { get; } = new();

        [ObservableProperty]
        private Season? _selectedSeason;

        /// <summary>
        /// Copies the chosen season's episodes into Episodes so the bound list shows one season at
        /// a time; a null selection leaves the list empty.
        /// </summary>
        partial void OnSelectedSeasonChanged(Season? value)
        {
            Episodes.Clear();
            if (value == null) return;
            foreach (var ep in value.Episodes)
                Episodes.Add(ep);
        }

        public ObservableCollection<Episode> Episodes { get; } = new();

        /// <summary>
        /// Stored states keyed by episode Id; null means they have not been fetched yet for the
        /// current series.
        /// </summary>
        private Dictionary<string, WatchedEpisode>? _episodeStates;

        public SeriesDetailsViewModel(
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

        public async Task LoadSeriesAsync(Series series)
        {
            IsLoading = true;
            ErrorMessage = null;
            Series = series;
            // Cleared so the states of a previously loaded series are never applied to this one's
            // episodes.
            _episodeStates = null;

            try
            {
                _currentPlaylist = await _playlistService.GetDefaultPlaylistAsync();
                if (_currentPlaylist == null)
                {
                    ErrorMessage = "No playlist found.";
                    return;
                }

                // Episode details and stream URLs come only from the Xtream API, so other playlist
                // types stop here with a message.
                if (_currentPlaylist.Type != "xtream")
                {
                    ErrorMessage = "Series details require an Xtream Codes playlist.";
                    return;
                }

                IsFavorite = await _favoriteService.IsSeriesFavoriteAsync(_currentPlaylist.Id, series.SeriesId);

                var info = await _xtreamApi.GetSeriesInfoAsync(
                    _currentPlaylist.ServerUrl,
                    _currentPlaylist.Username!,
                    _currentPlaylist.Password!,
                    series.SeriesId);

                if (info == null)
                {
                    ErrorMessage = "No series info returned from server.";
                    return;
                }

                // Apply extra details if available
                if (info.Info != null)
                {
                    series.Plot = info.Info.Plot;
                    series.Cast = info.Info.Cast;
                    series.Director = info.Info.Director;
                    series.Genre = info.Info.Genre;
                    series.ReleaseDate = info.Info.ReleaseDate;
                    // Only the first backdrop is kept; a missing or empty list gives null.
                    series.Backdrop = info.Info.BackdropPath?.FirstOrDefault();
                    OnPropertyChanged(nameof(Series)); // refresh for updated details/backdrop
                }

                Seasons.Clear();

                // The episode map is keyed by season as a string; with no map the fallback branch
                // below has nothing to build.
                var episodeKeys = info.Episodes?.Keys.ToList() ?? new List<string>();

                // A season list from the server is preferred; otherwise seasons are rebuilt from
                // the episode map keys.
                if (info.Seasons != null && info.Seasons.Count > 0)
                {
                    foreach (var seasonInfo in info.Seasons.OrderBy(seasonInfo => seasonInfo.SeasonNumber))
                    {
                        // The name falls back to "Season N" and the cover prefers the large image
                        // over the normal one.
                        var season = new Season
                        {
                            SeasonNumber = seasonInfo.SeasonNumber,
                            Name = seasonInfo.Name ?? $"Season {seasonInfo.SeasonNumber}",
                            Cover = seasonInfo.CoverBig ?? seasonInfo.Cover,
                            AirDate = seasonInfo.AirDate,
                            EpisodeCount = seasonInfo.EpisodeCount
                        };
                        // A season with no matching key in the episode map is still added, with no
                        // episodes.
                        await LoadEpisodesForSeason(season, info, series);
                        Seasons.Add(season);
                    }
                }
                else if (episodeKeys.Count > 0)
                {
                    // Fallback: build seasons from episode keys
                    foreach (var key in episodeKeys.OrderBy(k => int.TryParse(k, out var n) ? n : 0))
                    {
                        var seasonNum = int.TryParse(key, out var n) ? n : 1;
                        var season = new Season
                        {
                            SeasonNumber = seasonNum,
                            Name = $"Season {seasonNum}",
                            EpisodeCount = info.Episodes![key].Count
                        };
                        await LoadEpisodesForSeasonKey(season, key, info, series);
                        Seasons.Add(season);
                    }
                }

                // Setting the selection fills Episodes through OnSelectedSeasonChanged; with no
                // seasons it clears the previous series' season and episodes.
                SelectedSeason = Seasons.Count > 0 ? Seasons[0] : null;
            }
            catch (Exception ex)
            {
                // Any failure in the steps above lands here; seasons already added stay in
                // Seasons.
                ErrorMessage = "Failed to load series details: " + ex.Message;
                App.LogError("SeriesDetailsVM.LoadSeries", ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Matches a season to its episode list by the season number as text, so season 3 looks up
        /// key "3".
        /// </summary>
        private async Task LoadEpisodesForSeason(Season season, VodInfoResponse info, Series series)
        {
            var seasonKeyString = season.SeasonNumber.ToString();
            if (info.Episodes?.ContainsKey(seasonKeyString) == true)
            {
                await LoadEpisodesForSeasonKey(season, seasonKeyString, info, series);
            }
        }

        private async Task LoadEpisodesForSeasonKey(Season season, string key, VodInfoResponse info, Series series)
        {
            if (info.Episodes == null || !info.Episodes.ContainsKey(key))
                return;

            var pl = _currentPlaylist!;
            // Fetched only on the first season that has episodes; later seasons of the same load
            // reuse the cached dictionary.
            _episodeStates ??= await _favoriteService.GetEpisodeStatesAsync(pl.Id, series.SeriesId);

            var episodes = info.Episodes[key];

            // Episodes are added in ascending EpisodeNum order, which MarkWatchedUpToAsync relies
            // on to stop early.
            foreach (var ep in episodes.OrderBy(e => e.EpisodeNum))
            {
                // A missing Id becomes an empty string, and the title falls back to "Episode N";
                // the cover prefers the movie image over the large cover.
                var episode = new Episode
                {
                    Id = ep.Id ?? "",
                    EpisodeNum = ep.EpisodeNum,
                    Title = ep.Title ?? $"Episode {ep.EpisodeNum}",
                    ContainerExtension = ep.ContainerExtension,
                    Cover = ep.Info?.MovieImage ?? ep.Info?.CoverBig,
                    Plot = ep.Info?.Plot,
                    Duration = ep.Info?.Duration
                };
                // The container extension defaults to mp4 when the server gives none.
                episode.StreamUrl = XtreamApiService.BuildSeriesStreamUrl(
                    pl.ServerUrl, pl.Username!, pl.Password!, ep.Id ?? "", ep.ContainerExtension ?? "mp4");

                // Episodes without a stored state keep their default watched flag and resume
                // position.
                if (_episodeStates.TryGetValue(episode.Id, out var state))
                {
                    episode.IsWatched = state.IsWatched;
                    episode.ResumePosition = state.ResumePosition;
                }

                season.Episodes.Add(episode);
            }
        }

        [RelayCommand]
        private void PlayEpisode(Episode? episode)
        {
            // Resumes only when the episode reports progress; otherwise playback starts at 0.
            Play(episode, episode?.HasProgress == true ? episode.ResumePosition : 0);
        }

        [RelayCommand]
        private void PlayEpisodeFromStart(Episode? episode)
        {
            Play(episode, 0);
        }

        private void Play(Episode? episode, long resumePosition)
        {
            if (episode?.StreamUrl == null || Series == null) return;

            // For series "Show", season 1 and episode 5 this yields "Show - S01E05".
            var title = $"{Series.Name} - S{SelectedSeason?.SeasonNumber:D2}E{episode.EpisodeNum:D2}";

            // Parameters handed to PlayerPage; the season number falls back to 1 when nothing is
            // selected.
            var parameters = new Dictionary<string, object>
            {
                { "url", episode.StreamUrl },
                { "title", title },
                { "isLive", false },
                { "seriesId", Series.SeriesId },
                { "episodeId", episode.Id },
                { "seasonNumber", SelectedSeason?.SeasonNumber ?? 1 },
                { "episodeNumber", episode.EpisodeNum },
                { "episodeTitle", title },
                { "episodeCover", episode.Cover ?? Series.Cover ?? "" },
                { "resumePosition", resumePosition }
            };
            _navigationService.NavigateTo(typeof(PlayerPage), parameters);
        }

        [RelayCommand]
        private async Task ToggleEpisodeWatchedAsync(Episode? episode)
        {
            if (_currentPlaylist == null || Series == null || episode == null) return;
            // Marking watched stores a resume position of 0, while unmarking keeps the existing
            // position.
            bool watched = !episode.IsWatched;
            await _favoriteService.SetEpisodeWatchedAsync(
                _currentPlaylist.Id, Series.SeriesId,
                SelectedSeason?.SeasonNumber ?? 1, episode.EpisodeNum,
                episode.Id, watched, watched ? 0 : episode.ResumePosition);
            // Local flags change only after the store call returns, so a thrown error leaves the
            // episode as it was.
            episode.IsWatched = watched;
            if (watched) episode.ResumePosition = 0;
        }

        [RelayCommand]
        private async Task MarkWatchedUpToAsync(Episode? episode)
        {
            if (_currentPlaylist == null || Series == null || SelectedSeason == null || episode == null) return;
            // Walks the season in ascending order and stops at the first episode past the target;
            // with E1 already watched and target E3, only E2 and E3 are written.
            foreach (var ep in SelectedSeason.Episodes)
            {
                if (ep.EpisodeNum > episode.EpisodeNum) break;
                if (!ep.IsWatched)
                {
                    await _favoriteService.SetEpisodeWatchedAsync(
                        _currentPlaylist.Id, Series.SeriesId,
                        SelectedSeason.SeasonNumber, ep.EpisodeNum,
                        ep.Id, true, 0);
                    ep.IsWatched = true;
                    ep.ResumePosition = 0;
                }
            }
        }

        [RelayCommand]
        private async Task ToggleFavoriteAsync()
        {
            if (_currentPlaylist != null && Series != null)
            {
                // The stored favorite is toggled, then the local flag is flipped without reading
                // back the stored value, and it is copied onto the Series model.
                await _favoriteService.ToggleSeriesFavoriteAsync(
                    _currentPlaylist.Id, Series.SeriesId,
                    Series.Name, Series.Cover);
                IsFavorite = !IsFavorite;
                Series.IsFavorite = IsFavorite;
            }
        }

        [RelayCommand]
        private void GoBack()
        {
            _navigationService.GoBack();
        }
    }
}
