/*
 * Shows one series' details. Navigation hands over a Series, and on Loaded the view model loads
 * it. The page then copies title, rating, genre, plot, cover, seasons and episodes into its
 * controls by hand. Season choice, play, favorite, context-menu and back handlers forward to
 * view-model commands. OnNavigatedTo must run before Loaded, because Loaded does nothing until the
 * series has been stored.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Input;
using SyroNex.ViewModels;
using SyroNex.Models;

namespace SyroNex.Views;

public sealed partial class SeriesDetailsPage : Page
{
    /// <summary>
    /// Resolved from App.Services. All shown data and commands come through this instance.
    /// </summary>
    private readonly SeriesDetailsViewModel _viewModel;
    /// <summary>
    /// Null when the navigation parameter is not a Series, in which case Page_Loaded returns at
    /// once and the page stays unfilled.
    /// </summary>
    private Series? _series;

    public SeriesDetailsPage()
    {
        InitializeComponent();
        _viewModel = App.Services.GetRequiredService<SeriesDetailsViewModel>();
    }

    protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        _series = e.Parameter as Series;
    }

    private async void Page_Loaded(object sender, RoutedEventArgs e)
    {
        if (_series == null) return;

        try
        {
            LoadingRing.IsActive = true;
            ErrorText.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;

            // A failed load can show up two ways, as a non-empty ErrorMessage or as a thrown
            // exception. Both paths stop the spinner and show ErrorText instead of filling the
            // page.
            await _viewModel.LoadSeriesAsync(_series);

            LoadingRing.IsActive = false;

            if (!string.IsNullOrEmpty(_viewModel.ErrorMessage))
            {
                ErrorText.Text = _viewModel.ErrorMessage;
                ErrorText.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                return;
            }

            UpdateUI();
        }
        catch (Exception ex)
        {
            LoadingRing.IsActive = false;
            ErrorText.Text = $"Error: {ex.Message}";
            ErrorText.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
            App.LogError("SeriesDetailsPage_Loaded", ex);
        }
    }

    private void UpdateUI()
    {
        var series = _viewModel.Series;
        if (series == null) return;

        TitleText.Text = series.Name;
        // One decimal place, so a rating of 8 shows as "8.0".
        RatingText.Text = series.Rating.ToString("F1");
        GenreText.Text = series.Genre ?? "";
        PlotText.Text = series.Plot ?? "No description available.";

        // Only an absolute URI is handed to BitmapImage; a blank or relative cover leaves the
        // poster empty.
        if (!string.IsNullOrEmpty(series.Cover) && Uri.TryCreate(series.Cover, UriKind.Absolute, out var coverUri))
        {
            PosterImage.Source = new BitmapImage(coverUri);
        }

        SeasonCombo.ItemsSource = _viewModel.Seasons;
        EpisodesList.ItemsSource = _viewModel.Episodes;

        if (_viewModel.Seasons.Count > 0)
        {
            // Setting the index raises SeasonCombo_SelectionChanged, which hands the first season
            // to the view model's SelectedSeason.
            SeasonCombo.SelectedIndex = 0;
        }

        UpdateFavoriteUI();
    }

    private void UpdateFavoriteUI()
    {
        FavIcon.Glyph = _viewModel.IsFavorite ? "\uE735" : "\uE734";
        FavText.Text = _viewModel.IsFavorite ? "Favorited" : "Favorite";
    }

    private void SeasonCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selections that are not a Season, such as a cleared selection, are ignored.
        if (SeasonCombo.SelectedItem is Season season)
        {
            _viewModel.SelectedSeason = season;
        }
    }

    private void PlayEpisode_Click(object sender, RoutedEventArgs e)
    {
        // The episode travels in the button's Tag.
        if (sender is Button button && button.Tag is Episode episode)
        {
            _viewModel.PlayEpisodeCommand.Execute(episode);
        }
    }

    private async void BtnFavorite_Click(object sender, RoutedEventArgs e)
    {
        // The favorite display is not bound, so it is refreshed by hand after the toggle finishes.
        await _viewModel.ToggleFavoriteCommand.ExecuteAsync(null);
        UpdateFavoriteUI();
    }

    private void Episode_RightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        if (sender is FrameworkElement fe && fe.DataContext is Episode episode)
        {
            // Marking the event handled keeps the right-tap from also reaching parent elements.
            e.Handled = true;
            // Each entry is a label, an icon glyph and an action. The first entry shows the
            // episode's resume text instead of "Play" when it has saved progress.
            ItemMenu.Show(fe, e,
                (episode.HasProgress ? episode.ResumeText : "Play",      "\uE768", () => _viewModel.PlayEpisodeCommand.Execute(episode)),
                ("Play from start",                                     "\uE72C", () => _viewModel.PlayEpisodeFromStartCommand.Execute(episode)),
                (episode.WatchedMenuText,                               episode.IsWatched ? "\uE8D9" : "\uE7B3", async () => await _viewModel.ToggleEpisodeWatchedCommand.ExecuteAsync(episode)),
                ("Mark previous episodes as watched",                   "\uE73E", async () => await _viewModel.MarkWatchedUpToCommand.ExecuteAsync(episode)));
        }
    }

    private void BtnBack_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.GoBackCommand.Execute(null);
    }
}
