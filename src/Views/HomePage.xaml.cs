/*
 * Resolves its view model from the app's service container and, on load, runs the view model's
 * load command, then copies the results into named controls in code. If the load reports an error
 * message, the page navigates to the playlists page, passes that message along and fills nothing
 * else. Button and grid-item handlers only forward to view model commands, and clicked items of an
 * unexpected type are ignored.
 */
using SyroNex.ViewModels;
using SyroNex.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using Windows.UI;

namespace SyroNex.Views;

/// <summary>
/// Home page - Main dashboard with continue watching and navigation cards.
/// </summary>
public sealed partial class HomePage : Page
{
    private readonly HomeViewModel _viewModel;

    public HomePage()
    {
        InitializeComponent();
        // GetRequiredService throws if no HomeViewModel is registered, so the page cannot be built
        // without one.
        _viewModel = App.Services.GetRequiredService<HomeViewModel>();
    }

    /// <summary>
    /// The body sits in a try block so that an exception from this async void handler ends up in
    /// the catch below.
    /// </summary>
    private async void Page_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            LoadingRing.IsActive = true;

            // Awaited before any property is read, because the properties below are filled by this
            // command.
            await _viewModel.LoadDataCommand.ExecuteAsync(null);

            LoadingRing.IsActive = false;

            // Redirect to playlists page if DB error / no data
            if (!string.IsNullOrEmpty(_viewModel.LoadError))
            {
                // The load error is passed as the navigation parameter so the playlists page
                // receives the message.
                var navService = App.Services.GetRequiredService<NavigationService>();
                navService.NavigateTo(typeof(PlaylistsPage), _viewModel.LoadError);
                return;
            }

            // A null PlaylistInfo shows a fixed fallback text, and a null ExpirationInfo shows
            // nothing.
            PlaylistInfoText.Text = _viewModel.PlaylistInfo ?? "No playlist configured";
            ExpirationText.Text = _viewModel.ExpirationInfo ?? "";

            // Update continue watching
            ContinueGrid.ItemsSource = _viewModel.ContinueWatching;
            // Continue watching is shown or collapsed on each load, but the recent sections below
            // are only ever made visible here and otherwise keep their prior visibility.
            ContinueSection.Visibility = _viewModel.HasContinueWatching
                ? Visibility.Visible : Visibility.Collapsed;

            // Update recent
            if (_viewModel.HasRecentMovies)
            {
                RecentMoviesGrid.ItemsSource = _viewModel.RecentMovies;
                RecentMoviesSection.Visibility = Visibility.Visible;
            }

            if (_viewModel.HasRecentSeries)
            {
                RecentSeriesGrid.ItemsSource = _viewModel.RecentSeries;
                RecentSeriesSection.Visibility = Visibility.Visible;
            }
        }
        catch (Exception ex)
        {
            // The spinner is cleared again here because the earlier reset may not have run before
            // the exception.
            LoadingRing.IsActive = false;
            PlaylistInfoText.Text = $"Error: {ex.Message}";
        }
    }

    private void BtnLiveTv_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.NavigateToLiveTvCommand.Execute(null);
    }

    private void BtnMovies_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.NavigateToMoviesCommand.Execute(null);
    }

    private void BtnSeries_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.NavigateToSeriesCommand.Execute(null);
    }

    private void BtnPlaylists_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.NavigateToPlaylistsCommand.Execute(null);
    }

    private void ContinueGrid_ItemClick(object sender, ItemClickEventArgs e)
    {
        // The pattern match skips clicks on items that are not ContinueItem, so the command never
        // receives another type.
        if (e.ClickedItem is Models.ContinueItem item)
        {
            _viewModel.ResumeItemCommand.Execute(item);
        }
    }

    private void RecentMoviesGrid_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is Models.Movie movie)
        {
            _viewModel.OpenMovieCommand.Execute(movie);
        }
    }

    private void RecentSeriesGrid_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is Models.Series series)
        {
            _viewModel.OpenSeriesCommand.Execute(series);
        }
    }
}
