/*
 * Lists the stored playlists and offers add, edit, set-default and delete through the view model's
 * commands; each row's buttons carry their Playlist in Tag. The reason passed on navigation is
 * kept until Page_Loaded. That handler loads the list, then shows the view model's load error in
 * the message bar, or the reason when there is no error.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using SyroNex.Models;
using SyroNex.ViewModels;

namespace SyroNex.Views;

public sealed partial class PlaylistsPage : Page
{
    private readonly PlaylistsViewModel _viewModel;

    /// <summary>
    /// Why the page was opened (a load error from Home or a catalogue page), passed as navigation parameter.
    /// </summary>
    private string? _reason;

    public PlaylistsPage()
    {
        InitializeComponent();
        _viewModel = App.Services.GetRequiredService<PlaylistsViewModel>();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // A parameter that is not a string sets the reason to null, so an earlier reason is not
        // shown again.
        _reason = e.Parameter as string;
    }

    private async void Page_Loaded(object sender, RoutedEventArgs e)
    {
        LoadingRing.IsActive = true;
        await _viewModel.LoadPlaylistsCommand.ExecuteAsync(null);
        LoadingRing.IsActive = false;
        // ItemsSource is assigned once, after the load, to the collection object the view model
        // holds.
        PlaylistsList.ItemsSource = _viewModel.Playlists;
        // A load error takes precedence over the reason; with neither, the bar closes.
        ShowMessage(_viewModel.ErrorMessage ?? _reason);
    }

    private void ShowMessage(string? message)
    {
        MessageBar.IsOpen = !string.IsNullOrEmpty(message);
        MessageBar.Message = message ?? "";
    }

    private void BtnAdd_Click(object sender, RoutedEventArgs e) => _viewModel.AddPlaylistCommand.Execute(null);

    private void Edit_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: Playlist playlist })
            _viewModel.EditPlaylistCommand.Execute(playlist);
    }

    private async void SetDefault_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: Playlist playlist })
            await _viewModel.SetDefaultCommand.ExecuteAsync(playlist);
    }

    private async void Delete_Click(object sender, RoutedEventArgs e)
    {
        // A failure of the delete command is shown in the bar and logged, instead of leaving the
        // handler.
        if (sender is not FrameworkElement { Tag: Playlist playlist }) return;
        try
        {
            await _viewModel.DeletePlaylistCommand.ExecuteAsync(playlist);
        }
        catch (Exception ex)
        {
            ShowMessage("Failed to delete playlist: " + ex.Message);
            App.LogError("PlaylistsPage.Delete", ex);
        }
    }
}
