/*
 * Plays one stream in a MediaPlayer built from the navigation parameters and records progress
 * through the view model. OnNavigatedTo loads the view model, creates and starts the player, and
 * hooks its events. OnNavigatedFrom reads position and duration, detaches and disposes the player,
 * then saves progress unless MediaEnded has already saved the item as finished. The _ended flag is
 * the state these two paths share.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using SyroNex.Services;
using SyroNex.ViewModels;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace SyroNex.Views;

/// <summary>
/// Plays the url passed in the navigation parameters from its resume position; leaving the page saves
/// where a movie or an episode stopped, and the end of the media marks it watched.
/// </summary>
public sealed partial class PlayerPage : Page
{
    private readonly PlayerViewModel _viewModel;
    private MediaPlayer? _mediaPlayer;
    /// <summary>
    /// Set by MediaEnded, so leaving the page afterwards does not overwrite the finished save with
    /// a plain position.
    /// </summary>
    private bool _ended;

    public PlayerPage()
    {
        InitializeComponent();
        _viewModel = App.Services.GetRequiredService<PlayerViewModel>();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Without a parameter dictionary nothing is loaded and no player is made, so leaving the
        // page then saves nothing.
        if (e.Parameter is not IDictionary<string, object> parameters) return;
        _viewModel.Load(parameters);
        TitleText.Text = _viewModel.Title;

        if (!Uri.TryCreate(_viewModel.Url, UriKind.Absolute, out var uri))
        {
            ShowError("Cannot play this stream: the address is not valid.");
            return;
        }

        _mediaPlayer = new MediaPlayer { Source = MediaSource.CreateFromUri(uri), RealTimePlayback = _viewModel.IsLive };
        _mediaPlayer.MediaOpened += (player, _) =>
        {
            // The seek waits for MediaOpened, when the session has media to position. A resume
            // point of 0 plays from the start; 90000 would start at 1:30.
            if (_viewModel.ResumePosition > 0)
                player.PlaybackSession.Position = TimeSpan.FromMilliseconds(_viewModel.ResumePosition);
        };
        _mediaPlayer.MediaEnded += async (player, _) =>
        {
            _ended = true;
            // Position 0, the natural duration and watched set to true store the item as finished
            // with no resume point.
            await _viewModel.SaveProgressAsync(0, (long)player.PlaybackSession.NaturalDuration.TotalMilliseconds, true);
        };
        // MediaPlayer raises its events off the UI thread.
        _mediaPlayer.MediaFailed += (_, args) =>
            DispatcherQueue.TryEnqueue(() => ShowError("Cannot play this stream: " + args.ErrorMessage));
        Player.SetMediaPlayer(_mediaPlayer);
        _mediaPlayer.Play();
    }

    protected override async void OnNavigatedFrom(NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        if (_mediaPlayer == null) return;
        var session = _mediaPlayer.PlaybackSession;
        // Position and duration are read before the player is disposed.
        var position = (long)session.Position.TotalMilliseconds;
        var duration = (long)session.NaturalDuration.TotalMilliseconds;
        Player.SetMediaPlayer(null);
        _mediaPlayer.Dispose();
        _mediaPlayer = null;
        // This handler is async void, so navigation goes on without waiting for the save.
        if (!_ended)
            await _viewModel.SaveProgressAsync(position, duration, false);
    }

    private void ShowError(string message)
    {
        ErrorText.Text = message;
        ErrorText.Visibility = Visibility.Visible;
    }

    private void BtnBack_Click(object sender, RoutedEventArgs e)
    {
        App.Services.GetRequiredService<NavigationService>().GoBack();
    }
}
