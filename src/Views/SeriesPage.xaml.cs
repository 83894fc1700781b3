/*
 * Shows a grid of series that can be searched, sorted and filtered by category, backed by a
 * SeriesViewModel taken from the service container. On each load the page either does a full first
 * load or only refreshes item states. If the view model then reports an error, the page shows the
 * error panel and stops. Otherwise it binds the lists and restores search, sort and category from
 * the view model. Control events write back into view model properties, and one PropertyChanged
 * handler keeps the count text and grid source in step.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Extensions.DependencyInjection;
using SyroNex.Services;
using SyroNex.Models;
using SyroNex.ViewModels;
using Microsoft.UI.Xaml.Input;

namespace SyroNex.Views
{
    public sealed partial class SeriesPage : Page
    {
        private readonly SeriesViewModel _viewModel;
        /// <summary>
        /// Set on the first successful load so the PropertyChanged lambda is attached once, even
        /// though Page_Loaded can run again for the same page instance.
        /// </summary>
        private bool _countSubscribed;
        private DispatcherTimer? _searchTimer;

        public SeriesPage()
        {
            this.InitializeComponent();
            _viewModel = App.Services.GetRequiredService<SeriesViewModel>();
        }

        /// <summary>
        /// An async void handler cannot pass exceptions to a caller, so every failure lands in the
        /// catch below.
        /// </summary>
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the first load shows the ring and clears the error panel; later loads just
                // refresh the states of data already loaded.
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

                // Returning here leaves the lists unbound and never subscribes to PropertyChanged.
                if (!string.IsNullOrEmpty(_viewModel.ErrorMessage))
                {
                    ErrorText.Text = _viewModel.ErrorMessage;
                    ErrorPanel.Visibility = Visibility.Visible;
                    return;
                }

                CategoriesList.ItemsSource = _viewModel.Categories;
                SeriesGrid.ItemsSource = _viewModel.FilteredSeries;
                SearchBox.Text = _viewModel.SearchQuery;

                // Setting SelectedIndex raises SortCombo_SelectionChanged, so the selected item's
                // tag is written back to SelectedSortOrder. If there is no match, the first item's
                // tag replaces the stored order.
                SelectSortItem(_viewModel.SelectedSortOrder);

                CategoriesList.SelectedItem = _viewModel.SelectedCategory;
                // If the stored category is not in the list, the first category is chosen, and the
                // SelectionChanged handler then makes it the view model's category.
                if (CategoriesList.SelectedIndex < 0 && _viewModel.Categories.Count > 0)
                    CategoriesList.SelectedIndex = 0;

                CountText.Text = _viewModel.CountText;

                if (!_countSubscribed)
                {
                    _countSubscribed = true;
                    _viewModel.PropertyChanged += (s, args) =>
                    {
                        if (args.PropertyName == nameof(_viewModel.CountText))
                            CountText.Text = _viewModel.CountText;
                        else if (args.PropertyName == nameof(_viewModel.FilteredSeries))
                            SeriesGrid.ItemsSource = _viewModel.FilteredSeries;
                    };
                }
            }
            catch (Exception ex)
            {
                LoadingRing.IsActive = false;
                ErrorText.Text = $"Error: {ex.Message}";
                ErrorPanel.Visibility = Visibility.Visible;
                App.LogError("SeriesPage_Loaded", ex);
            }
        }

        /// <summary>
        /// Finds the item whose string Tag equals sort. For example, an unknown sort value falls
        /// through to index 0.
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
            var navService = App.Services.GetRequiredService<SyroNex.Services.NavigationService>();
            // The view model's error message is passed as the navigation parameter.
            navService.NavigateTo(typeof(PlaylistsPage), _viewModel.ErrorMessage);
        }

        /// <summary>
        /// Debounces typing: each keystroke restarts a 300 ms timer, so typing "abc" quickly sets
        /// SearchQuery once, to "abc".
        /// </summary>
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_searchTimer == null)
            {
                _searchTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
                _searchTimer.Tick += (s, a) =>
                {
                    // Stopping inside Tick makes the timer fire once per pause instead of
                    // repeating.
                    _searchTimer.Stop();
                    _viewModel.SearchQuery = SearchBox.Text;
                };
            }

            _searchTimer.Stop();
            _searchTimer.Start();
        }

        private void CategoriesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection is ignored, so the view model keeps its previous category.
            if (CategoriesList.SelectedItem is Category category)
                _viewModel.SelectedCategory = category;
        }

        private void SortCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SortCombo.SelectedItem is ComboBoxItem item && item.Tag is string tag)
                _viewModel.SelectedSortOrder = tag;
        }

        private void SeriesGrid_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (e.ClickedItem is Models.Series series)
                _viewModel.OpenSeriesDetailsCommand.Execute(series);
        }

        private void Poster_RightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            // Only elements whose DataContext is a Series get a menu.
            if (sender is not FrameworkElement element || element.DataContext is not Models.Series series)
                return;

            // Marking the event handled stops it from reaching parent elements.
            e.Handled = true;

            // Menu labels and icons are read from the series state when the menu opens, not when
            // an entry is chosen.
            ItemMenu.Show(element, e,
                ("Details", "\uE946", () => _viewModel.OpenSeriesDetailsCommand.Execute(series)),
                (series.FavoriteMenuText, series.IsFavorite ? "\uE8D9" : "\uEB51", async () => await _viewModel.ToggleFavoriteCommand.ExecuteAsync(series)),
                (series.WatchedMenuText, series.IsWatched ? "\uE7B3" : "\uE73E", async () => await _viewModel.ToggleWatchedCommand.ExecuteAsync(series)));
        }
    }
}
