/*
 * Builds right-click menus from ordered (text, glyph, action) entries, and drives a live TV page
 * with a category list, a channel list and a search box. The page loads its view model's data only
 * on the first Loaded, while later visits just await a refresh, and it stops at an error panel if
 * the view model reports a message. After that it binds the lists, restores the category selection
 * and subscribes once to PropertyChanged to keep the count and channel list current. Search text
 * reaches the view model only after a typing pause. A second partial part adds the favorite toggle
 * and the per-channel context menu.
 */
using SyroNex.ViewModels;
using SyroNex.Services;
using SyroNex.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;
using System;

namespace SyroNex.Views;

/// <summary>
/// Right-click context menu helper: every card supports
/// Play / Add to Favorites / Remove from Favorites (label flips based on state).
/// Shown at the pointer position (or anchored when invoked via keyboard).
/// </summary>
public static class ItemMenu
{
    /// <param name="anchor">The element to parent the flyout (and to anchor at when no pointer info).</param>
    /// <param name="e">RightTapped event args — when non-null the menu opens at the click point.</param>
    /// <param name="entries">Ordered menu entries: (text, fluent glyph, action).
    /// An empty glyph leaves the entry without an icon.</param>
    public static void Show(
        FrameworkElement anchor,
        RightTappedRoutedEventArgs? e,
        params (string Text, string Glyph, Action Run)[] entries)
    {
        // A new flyout is built on every call, and items appear in the order the entries are
        // given.
        var flyout = new MenuFlyout();
        foreach (var (text, glyph, run) in entries)
        {
            var item = new MenuFlyoutItem { Text = text };
            // A null or empty glyph leaves the item without an icon.
            if (!string.IsNullOrEmpty(glyph))
                item.Icon = new FontIcon { Glyph = glyph };
            // Each handler captures its own entry's action. An async lambda passed as Action runs
            // as async void.
            item.Click += (_, _) => run();
            flyout.Items.Add(item);
        }

        // With pointer args, the menu opens at the click point relative to the anchor. Otherwise
        // it uses the default placement at the anchor.
        if (e != null)
            flyout.ShowAt(anchor, e.GetPosition(anchor));
        else
            flyout.ShowAt(anchor);
    }
}

/// <summary>
/// Live TV page - Two-column layout with categories and channels.
/// </summary>
public sealed partial class LiveTvPage : Page
{
    private readonly LiveTvViewModel _viewModel;

    public LiveTvPage()
    {
        InitializeComponent();
        _viewModel = App.Services.GetRequiredService<LiveTvViewModel>();
    }

    /// <summary>
    /// Guards the PropertyChanged subscription so that repeated Loaded events on the same page do
    /// not add duplicate handlers. The handler is never removed.
    /// </summary>
    private bool _countSubscribed;

    private async void Page_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            if (!_viewModel.IsDataLoaded)
            {
                LoadingRing.IsActive = true;
                ErrorPanel.Visibility = Visibility.Collapsed;
                
                await _viewModel.LoadDataCommand.ExecuteAsync(null);
                
                LoadingRing.IsActive = false;
            }
            else
            {
                // When data is already loaded, the spinner and full load are skipped, and only the
                // view model's refresh is awaited.
                await _viewModel.RefreshStatesAsync();
            }

            // Error state
            if (!string.IsNullOrEmpty(_viewModel.ErrorMessage))
            {
                ErrorText.Text = _viewModel.ErrorMessage;
                ErrorPanel.Visibility = Visibility.Visible;
                return;
            }

            CategoriesList.ItemsSource = _viewModel.Categories;
            ChannelsList.ItemsSource = _viewModel.FilteredChannels;
            SearchBox.Text = _viewModel.SearchQuery;

            // If SelectedCategory is null or not in the list, SelectedIndex stays at -1 and the
            // first category is selected instead. Either assignment can raise SelectionChanged,
            // which writes the category back to the view model.
            CategoriesList.SelectedItem = _viewModel.SelectedCategory;
            if (CategoriesList.SelectedIndex < 0 && _viewModel.Categories.Count > 0)
                CategoriesList.SelectedIndex = 0;

            CountText.Text = _viewModel.CountText;

            if (!_countSubscribed)
            {
                _countSubscribed = true;
                // FilteredChannels changes are applied by reassigning ItemsSource, so the list
                // follows whenever the view model raises that property name.
                _viewModel.PropertyChanged += (s, args) =>
                {
                    if (args.PropertyName == nameof(LiveTvViewModel.CountText))
                        CountText.Text = _viewModel.CountText;
                    else if (args.PropertyName == nameof(LiveTvViewModel.FilteredChannels))
                        ChannelsList.ItemsSource = _viewModel.FilteredChannels;
                };
            }
        }
        catch (Exception ex)
        {
            // Errors are shown in the same panel as view model errors and are logged under the
            // handler's name.
            LoadingRing.IsActive = false;
            ErrorText.Text = $"Error: {ex.Message}";
            ErrorPanel.Visibility = Visibility.Visible;

            App.LogError("LiveTvPage_Loaded", ex);
        }
    }

    private void BtnFixPlaylist_Click(object sender, RoutedEventArgs e)
    {
        var navService = App.Services.GetRequiredService<NavigationService>();
        // Passes the current error message as the navigation parameter to the playlists page.
        navService.NavigateTo(typeof(PlaylistsPage), _viewModel.ErrorMessage);
    }

    private DispatcherTimer? _searchTimer;

    /// <summary>
    /// Debounces typing: each change restarts a 300 ms timer, and only the Tick pushes text. For
    /// example, typing "news" with under 300 ms between keys sends one update with "news". The
    /// timer is created lazily once and stops itself on Tick, so it fires once per pause.
    /// </summary>
    private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_searchTimer == null)
        {
            _searchTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            _searchTimer.Tick += (s, a) =>
            {
                _searchTimer.Stop();
                _viewModel.SearchQuery = SearchBox.Text;
            };
        }

        _searchTimer.Stop();
        _searchTimer.Start();
    }

    private void CategoriesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A cleared selection (null) leaves the view model's SelectedCategory unchanged.
        if (CategoriesList.SelectedItem is Category category)
        {
            _viewModel.SelectedCategory = category;
        }
    }

    private void ChannelsList_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is Channel channel)
        {
            _viewModel.PlayChannelCommand.Execute(channel);
        }
    }
}

public sealed partial class LiveTvPage
{
    private async void FavButton_Click(object sender, RoutedEventArgs e)
    {
        // The button's Tag must hold the Channel. Otherwise the click does nothing.
        if (sender is FrameworkElement fe && fe.Tag is Channel channel)
            await _viewModel.ToggleFavoriteCommand.ExecuteAsync(channel);
    }

    // Right-click a channel for Play / Add|Remove Favorites.
    private void Channel_RightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        // Reads the channel from DataContext rather than Tag. Marking the event handled stops it
        // from bubbling to parent handlers. The second entry's label and glyph are chosen from the
        // channel's current favorite state when the menu opens.
        if (sender is not FrameworkElement fe || fe.DataContext is not Channel channel) return;
        e.Handled = true;
        ItemMenu.Show(fe, e,
            ("Play", "\uE768", () => _viewModel.PlayChannelCommand.Execute(channel)),
            (channel.FavoriteMenuText, channel.IsFavorite ? "\uE8D9" : "\uE734",
                async () => await _viewModel.ToggleFavoriteCommand.ExecuteAsync(channel)));
    }
}
