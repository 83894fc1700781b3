/*
 * Shows the details of a movie passed as the navigation parameter. OnNavigatedTo stores that
 * movie, and Page_Loaded has the view model load it before copying the loaded data into named
 * controls by hand rather than through bindings. The buttons call view-model commands. After the
 * async watched and favourite toggles finish, the page redraws only the section that changed.
 */
using SyroNex.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SyroNex.Models;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SyroNex.Views;

public sealed partial class MovieDetailsPage : Page
{
    private readonly MovieDetailsViewModel _viewModel;
    private Models.Movie? _movie;

    public MovieDetailsPage()
    {
        InitializeComponent();
        // GetRequiredService throws if the view model is not registered in App.Services.
        _viewModel = App.Services.GetRequiredService<MovieDetailsViewModel>();
    }

    protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        
        // A parameter that is not a Movie gives null here, so Page_Loaded then loads nothing.
        _movie = e.Parameter as SyroNex.Models.Movie;
    }

    private async void Page_Loaded(object sender, RoutedEventArgs e)
    {
        if (_movie != null)
        {
            LoadingRing.IsActive = true;
            await _viewModel.LoadMovieAsync(_movie);
            LoadingRing.IsActive = false;
            // UpdateUI reads the view model's loaded Movie, not the navigation parameter.
            UpdateUI();
        }
    }

    private void UpdateUI()
    {
        var movie = _viewModel.Movie;
        if (movie != null)
        {
            TitleText.Text = movie.Name;
            // F1 keeps one decimal place, so a rating of 8 shows as "8.0".
            RatingText.Text = movie.Rating.ToString("F1");
            DurationText.Text = movie.Duration ?? "";
            YearText.Text = movie.ReleaseDate ?? "";
            GenreText.Text = movie.Genre ?? "";
            PlotText.Text = movie.Plot ?? "No synopsis available.";
            CastText.Text = movie.Cast ?? "Unknown";
            DirectorText.Text = movie.Director ?? "Unknown";
            
            // A poster is set only for an absolute URI; otherwise the image keeps its earlier
            // source.
            if (!string.IsNullOrEmpty(movie.StreamIcon) && Uri.TryCreate(movie.StreamIcon, UriKind.Absolute, out var posterUri))
            {
                PosterImage.Source = new BitmapImage(posterUri);
            }
            
            UpdateFavoriteUI();
            UpdateWatchedUI();
        }
    }

    private void UpdateWatchedUI()
    {
        var movie = _viewModel.Movie;
        if (movie == null) return;

        WatchedIcon.Glyph = movie.IsWatched ? "\uE8D9" : "\uE7B3";
        WatchedText.Text = movie.IsWatched ? "Mark as unwatched" : "Mark as watched";

        // Resume: show the stored position instead of "Play"
        var hasProgress = movie.HasProgress;
        // The colons are escaped because custom TimeSpan formats need literal characters escaped;
        // 3723000 ms shows as "Resume 1:02:03".
        PlayText.Text = hasProgress
            ? $"Resume {TimeSpan.FromMilliseconds(movie.ResumePosition):h\\:mm\\:ss}"
            : "Play";

        ResumeBar.Visibility = hasProgress ? Visibility.Visible : Visibility.Collapsed;
        // The bar's value is set even while it is collapsed.
        ResumeBar.Value = movie.ProgressPercent;

        BtnPlayFromStart.Visibility = hasProgress ? Visibility.Visible : Visibility.Collapsed;
    }

    private void BtnPlayFromStart_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.PlayFromStartCommand.Execute(null);
    }

    private async void BtnWatched_Click(object sender, RoutedEventArgs e)
    {
        await _viewModel.ToggleWatchedCommand.ExecuteAsync(null);
        // The watched state is read again after the command completes, so the glyph and text match
        // the toggled value.
        UpdateWatchedUI();
    }

    private void UpdateFavoriteUI()
    {
        if (_viewModel.IsFavorite)
        {
            FavIcon.Glyph = "\uE735"; // Filled star
            FavText.Text = "Remove from Favorites";
        }
        else
        {
            FavIcon.Glyph = "\uE734"; // Outline star
            FavText.Text = "Add to Favorites";
        }
    }

    private void BtnPlay_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.PlayMovieCommand.Execute(null);
    }

    private async void BtnFavorite_Click(object sender, RoutedEventArgs e)
    {
        await _viewModel.ToggleFavoriteCommand.ExecuteAsync(null);
        // The favourite state is refreshed only once the toggle has completed.
        UpdateFavoriteUI();
    }

    private void BtnBack_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.GoBackCommand.Execute(null);
    }
}
