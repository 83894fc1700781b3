/*
 * Code-behind for a page listing movies by category. On load it makes the shared VodViewModel
 * fetch or refresh its data, then binds categories, the filtered movie list, search text, sort
 * order and count to the controls. User input flows back as view model properties: search text
 * after a short timer, and category and sort choices as they change. A PropertyChanged handler
 * pushes count and list changes to the page. Clicks and right-click menus run the view model's
 * commands, and a failed load shows an error panel whose button opens the playlists page.
 */
using SyroNex.Models;
using SyroNex.Services;
using SyroNex.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System;
using System.ComponentModel;
using Windows.Foundation;
using Windows.UI;

namespace SyroNex.Views;

public sealed partial class VodPage : Page
{
    /// <summary>
    /// Taken from the app's service container rather than created here; its IsDataLoaded flag
    /// decides between a full load and a state refresh.
    /// </summary>
    private readonly VodViewModel _viewModel;
    /// <summary>
    /// Set once the PropertyChanged handler is attached, so later Loaded events on this page do not
    /// stack duplicate handlers.
    /// </summary>
    private bool _countSubscribed;

    public VodPage()
    {
        InitializeComponent();
        _viewModel = App.Services.GetRequiredService<VodViewModel>();
    }

    /// <summary>
    /// Debounce timer for the search box, created on the first keystroke and reused after that.
    /// </summary>
    private DispatcherTimer? _searchTimer;

    private async void Page_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            if (!_viewModel.IsDataLoaded)
            {
                LoadingRing.IsActive = true;
                ErrorPanel.Visibility = Visibility.Collapsed;
                await _viewModel.ForceLoadDataAsync();
                LoadingRing.IsActive = false;
            }
            else
            {
                await _viewModel.RefreshStatesAsync();
            }

            // A load error stops here, before any list is bound, so the controls stay empty behind
            // the error panel.
            if (!string.IsNullOrEmpty(_viewModel.ErrorMessage))
            {
                ErrorText.Text = _viewModel.ErrorMessage;
                ErrorPanel.Visibility = Visibility.Visible;
                return;
            }

            CategoriesList.ItemsSource = _viewModel.Categories;
            MoviesGrid.ItemsSource = _viewModel.FilteredMovies;
            SearchBox.Text = _viewModel.SearchQuery;
            // Setting these selections raises the controls' SelectionChanged handlers, which write
            // the chosen values back to the view model.
            SelectSortItem(_viewModel.SelectedSortOrder);
            CategoriesList.SelectedItem = _viewModel.SelectedCategory;
            // If the stored category is not in the list, the first category is selected, and its
            // handler makes that the view model's choice too.
            if (CategoriesList.SelectedIndex < 0 && _viewModel.Categories.Count > 0)
                CategoriesList.SelectedIndex = 0;
            CountText.Text = _viewModel.CountText;

            if (!_countSubscribed)
            {
                _countSubscribed = true;
                // FilteredMovies is reassigned to ItemsSource on each change, so a newly built
                // collection replaces the grid's source.
                _viewModel.PropertyChanged += (s, args) =>
                {
                    if (args.PropertyName == nameof(VodViewModel.CountText))
                        CountText.Text = _viewModel.CountText;
                    else if (args.PropertyName == nameof(VodViewModel.FilteredMovies))
                        MoviesGrid.ItemsSource = _viewModel.FilteredMovies;
                };
            }
        }
        catch (Exception ex)
        {
            // The ring is stopped here too, since an exception from ForceLoadDataAsync skips the
            // line that would have stopped it.
            LoadingRing.IsActive = false;
            ErrorText.Text = $"Error: {ex.Message}";
            ErrorPanel.Visibility = Visibility.Visible;
            App.LogError("VodPage_Loaded", ex);
        }
    }

    /// <summary>
    /// Picks the entry whose string Tag equals the sort key. With no match it falls back to the
    /// first entry, whose selection handler then sets that entry's tag as the view model's sort
    /// order.
    /// </summary>
    private void SelectSortItem(string sort)
    {
        for (int i = 0; i < SortCombo.Items.Count; i++)
        {
            if (SortCombo.Items[i] is ComboBoxItem item && item.Tag is string tag && tag == sort)
            {
                SortCombo.SelectedIndex = i;
                return;
            }
        }
        SortCombo.SelectedIndex = 0;
    }

    private void BtnFixPlaylist_Click(object sender, RoutedEventArgs e)
    {
        var nav = App.Services.GetRequiredService<NavigationService>();
        // The error message travels to the playlists page as the navigation parameter.
        nav.NavigateTo(typeof(PlaylistsPage), _viewModel.ErrorMessage);
    }

    private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Each keystroke restarts the 300 ms wait, so typing three letters quickly sends one query
        // with the full text 300 ms after the last key.
        if (_searchTimer == null)
        {
            _searchTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            _searchTimer.Tick += (s, a) =>
            {
                _searchTimer!.Stop();
                _viewModel.SearchQuery = SearchBox.Text;
            };
        }
        _searchTimer.Stop();
        _searchTimer.Start();
    }

    private void CategoriesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selections that are not a Category, such as a cleared selection, are ignored.
        if (CategoriesList.SelectedItem is Category cat)
            _viewModel.SelectedCategory = cat;
    }

    private void SortCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (SortCombo.SelectedItem is ComboBoxItem item && item.Tag is string tag)
            _viewModel.SelectedSortOrder = tag;
    }

    private void MoviesGrid_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is Movie movie)
            _viewModel.OpenMovieDetailsCommand.Execute(movie);
    }

    private void Poster_RightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        if (sender is FrameworkElement fe && fe.DataContext is Movie movie)
        {
            // Marking the event handled keeps the right tap from bubbling further up the visual
            // tree.
            e.Handled = true;

            // Each entry is a label, an icon glyph and an action. Favorite and watched labels and
            // glyphs reflect the movie's state when the menu opens.
            ItemMenu.Show(fe, e,
                ("Details", "\uE946", () => _viewModel.OpenMovieDetailsCommand.Execute(movie)),
                (movie.FavoriteMenuText, movie.IsFavorite ? "\uE8D9" : "\uEB51", async () => await _viewModel.ToggleFavoriteCommand.ExecuteAsync(movie)),
                (movie.WatchedMenuText,  movie.IsWatched  ? "\uE7B3" : "\uE73E", async () => await _viewModel.ToggleWatchedCommand.ExecuteAsync(movie)));
        }
    }
}
