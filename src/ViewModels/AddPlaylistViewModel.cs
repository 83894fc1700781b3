/*
 * Backs a form that adds or edits either an Xtream Codes playlist (server, username, password) or
 * an M3U playlist (one URL), reporting progress through IsLoading, StatusMessage and IsError.
 * LoadPlaylist puts the view model into edit mode; without it, saving creates a new playlist. Both
 * the test and save commands first try to read Xtream credentials out of a pasted M3U URL, which
 * can overwrite the server, user and password fields and switch the type to Xtream. Saving writes
 * through PlaylistService, makes a newly added playlist the default, clears cached data in the
 * live TV, VOD and series view models, and navigates home.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using SyroNex.Models;
using SyroNex.Models.Api;
using SyroNex.Services;
using SyroNex.Views;

namespace SyroNex.ViewModels;

public partial class AddPlaylistViewModel : ObservableObject
{
    /// <summary>
    /// Injected services, assigned once in the constructor and never replaced.
    /// </summary>
    private readonly XtreamApiService _xtreamApi;
    private readonly PlaylistService _playlistService;
    private readonly SettingsService _settingsService;
    private readonly NavigationService _navigationService;

    /// <summary>
    /// Null in add mode; set by LoadPlaylist, and SaveAsync then updates this same instance in
    /// place instead of creating a new one.
    /// </summary>
    private Playlist? _editingPlaylist;

    [ObservableProperty]
    private string _name = string.Empty;

    /// <summary>
    /// The code compares against "xtream" and "m3u" only; any other value takes the M3U branch in
    /// TestConnectionAsync, and in SaveAsync it stores null for all four connection fields.
    /// </summary>
    [ObservableProperty]
    private string _selectedType = "xtream";

    [ObservableProperty]
    private string _serverUrl = string.Empty;

    [ObservableProperty]
    private string _username = string.Empty;

    [ObservableProperty]
    private string _password = string.Empty;

    [ObservableProperty]
    private string _m3uUrl = string.Empty;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _statusMessage;

    [ObservableProperty]
    private bool _isError;

    [ObservableProperty]
    private bool _isEditing;

    [ObservableProperty]
    private string _pageTitle = "Add Playlist";

    public AddPlaylistViewModel(
        XtreamApiService xtreamApi,
        PlaylistService playlistService,
        SettingsService settingsService,
        NavigationService navigationService)
    {
        _xtreamApi = xtreamApi;
        _playlistService = playlistService;
        _settingsService = settingsService;
        _navigationService = navigationService;
    }

    /// <summary>
    /// Normalize a server URL: ensure http://, keep only scheme, host and a non-default port.
    /// </summary>
    public static string NormalizeServerUrl(string? url)
    {
        // Null or whitespace-only input comes back as an empty string, not null.
        var u = (url ?? "").Trim();
        if (u.Length == 0) return u;

        // Ensure protocol
        if (!u.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !u.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            u = "http://" + u;
        }

        // Parse and rebuild clean
        try
        {
            var uri = new Uri(u);
            var result = uri.Scheme + "://" + uri.Host;
            if (!uri.IsDefaultPort)
                result += ":" + uri.Port;
            return result;
        }
        catch
        {
            // Trim trailing slash
            return u.TrimEnd('/');
        }
    }

    /// <summary>
    /// Try to extract Xtream Codes credentials from a URL.
    /// Matches any URL with username+password query params.
    /// Also matches Xtream-style REST URLs: /playlist/user/pass, /live|movie|series/user/pass/...
    /// Returns true if credentials were found and all fields were populated.
    /// </summary>
    public bool TryDetectXtreamFromUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url)) return false;

        try
        {
            // No scheme is added here, so a URL without one does not parse and the method returns
            // false through the catch.
            var uri = new Uri(url.Trim());

            string baseUrl = uri.Scheme + "://" + uri.Host;
            // Only the scheme's own default port is left out.
            if (!uri.IsDefaultPort)
                baseUrl += $":{uri.Port}";

            // Pattern 1: Xtream Codes query string — ?username=X&password=Y
            if (!string.IsNullOrEmpty(uri.Query))
            {
                var query = System.Web.HttpUtility.ParseQueryString(uri.Query);
                var user = query["username"];
                var pass = query["password"];
                if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(pass))
                {
                    ServerUrl = baseUrl;
                    Username = user;
                    Password = pass;
                    SelectedType = "xtream";
                    return true;
                }
            }

            // Pattern 2: Xtream REST path — /playlist/USER/PASS or /live/USER/PASS/...
            var path = uri.AbsolutePath.Trim('/');
            // "/live/u/p/123.ts" splits into ["live","u","p","123.ts"]; segment names are compared
            // case-sensitively below.
            var segments = path.Split('/');
            // A "playlist" path needs three segments, while live, movie and series paths need a
            // fourth (the stream) as well.
            if (segments.Length >= 3)
            {
                string? detectedUser = null;
                string? detectedPass = null;

                // /playlist/USERNAME/PASSWORD or /live|movie|series/USERNAME/PASSWORD/STREAM
                if (segments[0] == "playlist" ||
                    ((segments[0] == "live" || segments[0] == "movie" || segments[0] == "series") && segments.Length >= 4))
                {
                    detectedUser = segments[1];
                    detectedPass = segments[2];
                }

                // A segment containing a dot, such as "p.m3u" in "/playlist/u/p.m3u", makes this
                // match fail and the method returns false.
                if (!string.IsNullOrEmpty(detectedUser) && !string.IsNullOrEmpty(detectedPass)
                    && !detectedUser.Contains('.') && !detectedPass.Contains('.'))
                {
                    ServerUrl = baseUrl;
                    Username = detectedUser;
                    Password = detectedPass;
                    SelectedType = "xtream";
                    return true;
                }
            }
        }
        catch
        {
            // Not a valid URI, skip
        }

        // On false, no property has been changed.
        return false;
    }

    public void LoadPlaylist(Playlist playlist)
    {
        // A null argument leaves the view model in its current mode.
        if (playlist == null) return;
        _editingPlaylist = playlist;
        IsEditing = true;
        PageTitle = "Edit Playlist";
        Name = playlist.Name;
        // The stored type is copied as-is, so it also decides which branch the commands take.
        SelectedType = playlist.Type;
        ServerUrl = playlist.ServerUrl ?? "";
        Username = playlist.Username ?? "";
        Password = playlist.Password ?? "";
        M3uUrl = playlist.M3uUrl ?? "";
    }

    /// <summary>
    /// The toolkit generates TestConnectionCommand from this method.
    /// </summary>
    [RelayCommand]
    private async Task TestConnectionAsync()
    {
        // Earlier status is cleared so a stale error does not linger during the new attempt.
        IsLoading = true;
        StatusMessage = null;
        IsError = false;

        try
        {
            // Auto-detect Xtream Codes credentials from pasted M3U URL
            if (SelectedType == "m3u" && !string.IsNullOrWhiteSpace(M3uUrl))
            {
                // On success SelectedType becomes "xtream", so the check just below tests the
                // detected credentials right away; M3uUrl itself is left unchanged.
                if (TryDetectXtreamFromUrl(M3uUrl))
                    StatusMessage = "Xtream Codes detected from URL! Switched to Xtream mode.";
            }

            if (SelectedType == "xtream")
            {
                if (string.IsNullOrWhiteSpace(ServerUrl) || string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
                {
                    StatusMessage = "Please fill in all fields.";
                    IsError = true;
                    return;
                }

                var serverUrl = NormalizeServerUrl(ServerUrl);
                // Only this local copy is normalized; the ServerUrl property keeps the text as
                // typed until SaveAsync normalizes it again.
                var result = await _xtreamApi.AuthenticateAsync(serverUrl, Username.Trim(), Password.Trim());
                // Success requires UserInfo.Auth to equal 1; a null result or null UserInfo counts
                // as failure.
                if (result != null && result.UserInfo?.Auth == 1)
                {
                    StatusMessage = "Connection successful! Status: " + result.UserInfo.Status;
                    IsError = false;
                    // A default name is filled only when the user has not entered one.
                    if (string.IsNullOrWhiteSpace(Name))
                        Name = "Xtream - " + Username.Trim();
                }
                else
                {
                    StatusMessage = "Authentication failed. Check your credentials.";
                    IsError = true;
                }
            }
            else
            {
                // The M3U branch makes no network request; it only checks that a URL is present.
                if (string.IsNullOrWhiteSpace(M3uUrl))
                {
                    StatusMessage = "Please enter M3U URL.";
                    IsError = true;
                    return;
                }
                StatusMessage = "M3U URL set. Save to use it.";
                IsError = false;

                if (string.IsNullOrWhiteSpace(Name))
                    Name = "M3U Playlist";
            }
        }
        catch (Exception ex)
        {
            // Exceptions from the authentication call end up here and are shown as text.
            StatusMessage = "Connection failed: " + ex.Message;
            IsError = true;
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // The name check runs before detection, so an empty name stops the save with no field
        // changes.
        if (string.IsNullOrWhiteSpace(Name))
        {
            StatusMessage = "Please enter a name.";
            IsError = true;
            return;
        }

        // Auto-detect Xtream from M3U URL on save too
        if (SelectedType == "m3u" && !string.IsNullOrWhiteSpace(M3uUrl))
            TryDetectXtreamFromUrl(M3uUrl);

        IsLoading = true;
        try
        {
            if (IsEditing && _editingPlaylist != null)
            {
                _editingPlaylist.Name = Name.Trim();
                _editingPlaylist.Type = SelectedType;
                // Fields belonging to the other type are set to null, so switching type clears the
                // old values.
                _editingPlaylist.ServerUrl = SelectedType == "xtream" ? NormalizeServerUrl(ServerUrl) : null;
                _editingPlaylist.Username = SelectedType == "xtream" ? Username.Trim() : null;
                _editingPlaylist.Password = SelectedType == "xtream" ? Password.Trim() : null;
                _editingPlaylist.M3uUrl = SelectedType == "m3u" ? M3uUrl.Trim() : null;

                // The fields above are assigned before this call, so if it throws, the in-memory
                // playlist already holds the new values.
                await _playlistService.UpdatePlaylistAsync(_editingPlaylist);
            }
            else
            {
                var playlist = new Playlist
                {
                    Name = Name.Trim(),
                    Type = SelectedType,
                    ServerUrl = SelectedType == "xtream" ? NormalizeServerUrl(ServerUrl) : null,
                    Username = SelectedType == "xtream" ? Username.Trim() : null,
                    Password = SelectedType == "xtream" ? Password.Trim() : null,
                    M3uUrl = SelectedType == "m3u" ? M3uUrl.Trim() : null
                };

                // The returned instance supplies the Id used to mark the new playlist as default.
                var saved = await _playlistService.AddPlaylistAsync(playlist);

                // Always set new playlist as the default/active one
                await _playlistService.SetDefaultPlaylistAsync(saved.Id);
                // The default is recorded both through the playlist service and in settings.
                _settingsService.DefaultPlaylistId = saved.Id;
            }

            // Clear cached VM data so the new playlist loads fresh
            try
            {
                // Any error from these calls is swallowed, so the save still counts as successful
                // and navigation still happens.
                App.Services.GetRequiredService<LiveTvViewModel>().ClearData();
                App.Services.GetRequiredService<VodViewModel>().ClearData();
                App.Services.GetRequiredService<SeriesViewModel>().ClearData();
            }
            catch { }

            // Navigate to HomePage
            _navigationService.NavigateTo(typeof(HomePage));

            // Update the nav menu selection to Home
            try
            {
                // If the window is not a MainWindow or has no navigation view, the selection is
                // left alone.
                var mainWindow = App.MainWindow as MainWindow;
                var nav = mainWindow?.GetNavigationView();
                if (nav != null && nav.MenuItems.Count > 0)
                    nav.SelectedItem = nav.MenuItems[0];
            }
            catch { }
        }
        catch (Exception ex)
        {
            // Errors from adding, updating or setting the default show up here and keep the user
            // on the form.
            StatusMessage = "Failed to save: " + ex.Message;
            IsError = true;
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // Leaves without saving; edits already typed are not written to the playlist.
        if (_navigationService.CanGoBack)
            _navigationService.GoBack();
        else
            _navigationService.NavigateTo(typeof(HomePage));
    }
}
