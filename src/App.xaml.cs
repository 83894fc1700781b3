/*
 * Starts the app and builds its shared state in a fixed order. OnLaunched creates the data folder,
 * registers services and view models in a container kept in the static Services property, creates
 * the database when it is absent and applies the saved language. Only then is the main window
 * built, because its constructor resolves services and hands its frame to NavigationService. The
 * first page is Home when any playlist exists, else Welcome. Unhandled exceptions are passed to
 * LogError.
 */
using System;
using System.IO;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using SyroNex.Services;
using SyroNex.Testing;
using SyroNex.ViewModels;
using SyroNex.Views;

namespace SyroNex;

public partial class App : Application
{
    /// <summary>
    /// %LOCALAPPDATA%\SyroNex: the database, settings.json and error.log.
    /// </summary>
    public static readonly string DataFolder =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SyroNex");

    /// <summary>
    /// Stays null until OnLaunched builds the container, so nothing may resolve services earlier.
    /// </summary>
    public static IServiceProvider Services { get; private set; } = null!;

    public static Window MainWindow { get; private set; } = null!;

    public App()
    {
        InitializeComponent();
        UnhandledException += (_, e) => LogError("Unhandled", e.Exception);
    }

    /// <summary>
    /// Appends the error to error.log in the data folder; a failure to write is ignored.
    /// </summary>
    public static void LogError(string where, Exception ex)
    {
        // The "O" format writes a round-trip local timestamp. If the folder does not exist yet,
        // the append throws and the catch drops the entry.
        try { File.AppendAllText(Path.Combine(DataFolder, "error.log"), $"{DateTime.Now:O} {where}: {ex}{Environment.NewLine}"); }
        catch { }
    }

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        // Must run before anything opens the SQLite file or writes error.log here; it does nothing
        // when the folder already exists.
        Directory.CreateDirectory(DataFolder);
        // One client is shared by the Xtream and M3U services.
        var http = new HttpClient();
        var services = new ServiceCollection()
            .AddSingleton(new PlaylistService(DataFolder))
            .AddSingleton(new SettingsService(DataFolder))
            .AddSingleton(new FavoriteService(DataFolder))
            .AddSingleton(new XtreamApiService(http))
            .AddSingleton(new M3uService(http))
            .AddSingleton<NavigationService>()
            .AddSingleton<LocalizationService>()
            .AddSingleton<MainViewModel>()
            // The catalogues stay loaded between visits; pages and cache clearing share these instances.
            .AddSingleton<LiveTvViewModel>()
            .AddSingleton<VodViewModel>()
            .AddSingleton<SeriesViewModel>()
            .AddTransient<HomeViewModel>()
            .AddTransient<PlaylistsViewModel>()
            .AddTransient<AddPlaylistViewModel>()
            .AddTransient<SettingsViewModel>()
            .AddTransient<MovieDetailsViewModel>()
            .AddTransient<SeriesDetailsViewModel>()
            .AddTransient<PlayerViewModel>();
        // The instances registered above are the singletons themselves; each transient view model
        // is created anew on every resolve.
        Services = services.BuildServiceProvider();

        // Creates the file and its tables only when the database is absent; an existing database
        // is left as it is.
        using (var db = new AppDbContext(DataFolder))
            db.Database.EnsureCreated();

        Services.GetRequiredService<LocalizationService>().Initialize(Services.GetRequiredService<SettingsService>().Language);
        TestDriver.SeedPlaylistIfRequested();

        // Must follow BuildServiceProvider and come before NavigateTo, which returns false while
        // NavigationService has no frame.
        MainWindow = new SyroNex.MainWindow();
        // A count above zero picks HomePage; an empty table picks WelcomePage.
        var hasPlaylist = Services.GetRequiredService<PlaylistService>().GetAllPlaylistsAsync().GetAwaiter().GetResult().Count > 0;
        Services.GetRequiredService<NavigationService>().NavigateTo(hasPlaylist ? typeof(HomePage) : typeof(WelcomePage));
        MainWindow.Activate();

        TestDriver.StartIfRequested();
    }
}
