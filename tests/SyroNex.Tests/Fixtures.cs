using Microsoft.AspNetCore.Builder;
using SyroNex.Services;
using XtreamServer;

namespace SyroNex.Tests;

/// <summary>
/// The stand-in provider on a free loopback port, with the account from its catalogue.
/// </summary>
public sealed class StubServerFixture : IAsyncLifetime
{
    public const string User = "demo";
    public const string Pass = "demo123";
    private WebApplication? _app;

    public string Url { get; private set; } = "";
    public XtreamApiService Api { get; } = new(new HttpClient());

    public async Task InitializeAsync()
    {
        _app = StubServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
        await _app.StartAsync();
        Url = _app.Urls.First();
    }

    public async Task DisposeAsync() => await _app!.DisposeAsync();
}

/// <summary>
/// A temporary data folder holding a fresh database, as the app creates it at start.
/// </summary>
public sealed class DataFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("syronex-").FullName;

    public DataFolder()
    {
        using var db = new AppDbContext(Path);
        db.Database.EnsureCreated();
    }

    public void Dispose()
    {
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(Path, true);
    }
}
