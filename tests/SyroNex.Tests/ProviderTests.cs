using SyroNex.Services;

namespace SyroNex.Tests;

public class ProviderTests : IClassFixture<StubServerFixture>
{
    private readonly StubServerFixture _stub;

    public ProviderTests(StubServerFixture stub)
    {
        _stub = stub;
    }

    [Fact]
    public async Task TestConnection_AcceptsTheRightPasswordOnly()
    {
        var ok = await _stub.Api.AuthenticateAsync(_stub.Url, StubServerFixture.User, StubServerFixture.Pass);
        // A wrong password still gets an answer, carrying Auth 0, rather than a failure.
        var wrong = await _stub.Api.AuthenticateAsync(_stub.Url, StubServerFixture.User, "wrong");

        Assert.Equal(1, ok!.UserInfo!.Auth);
        Assert.Equal("Active", ok.UserInfo.Status);
        Assert.Equal(2031, ok.UserInfo.GetExpirationDate()!.Value.Year);
        Assert.Equal(0, wrong!.UserInfo!.Auth);
    }

    [Fact]
    public async Task LiveChannels_ComeFromXtreamAndFromTheM3uPlaylist()
    {
        var categories = await _stub.Api.GetLiveCategoriesAsync(_stub.Url, StubServerFixture.User, StubServerFixture.Pass);
        var streams = await _stub.Api.GetLiveStreamsAsync(_stub.Url, StubServerFixture.User, StubServerFixture.Pass);
        // The same channels are fetched through /channels.m3u, the address that carries no
        // credentials.
        var m3u = await new M3uService(new HttpClient())
            .LoadChannelsAsync($"{_stub.Url}/channels.m3u");

        Assert.Equal(3, categories.Count);
        Assert.Equal(new[] { 101, 102, 103, 104, 105 }, streams.Select(s => s.StreamId));
        // The M3U list must give the same names, in the same order, as the Xtream list.
        Assert.Equal(streams.Select(s => s.Name), m3u.Select(c => c.Name));
        // Through M3U the category is the group title text, such as News, not a category id.
        Assert.Equal("News", m3u[1].CategoryId);
        // The M3U url for channel 102 must equal the Xtream live url built from the credentials,
        // because each entry carries them in its address.
        Assert.Equal(XtreamApiService.BuildLiveStreamUrl(_stub.Url, "demo", "demo123", 102), m3u[1].StreamUrl);
    }

    [Fact]
    public async Task Movies_ListWithRatingsAndDetails()
    {
        var movies = await _stub.Api.GetVodStreamsAsync(_stub.Url, StubServerFixture.User, StubServerFixture.Pass);
        // The info for movie 202 carries plot, release date and duration under info, and the
        // container extension under movie_data.
        var info = await _stub.Api.GetVodInfoAsync(_stub.Url, StubServerFixture.User, StubServerFixture.Pass, 202);

        Assert.Equal(new[] { 7.4, 6.1, 0 }, movies.Select(m => m.GetRatingValue()));
        Assert.Equal("Dock workers stand against a smuggling ring.", info!.Info!.Plot);
        Assert.Equal("2024-02-20", info.Info.ReleaseDate);
        Assert.Equal(6900, info.Info.DurationSecs);
        Assert.Equal("mkv", info.MovieData!.ContainerExtension);
        Assert.EndsWith("/movie/demo/demo123/202.mkv", XtreamApiService.BuildMovieStreamUrl(_stub.Url, "demo", "demo123", 202, "mkv"));
    }

    [Fact]
    public async Task Series_HaveSeasonsWithEpisodesKeyedBySeasonNumber()
    {
        var series = await _stub.Api.GetSeriesAsync(_stub.Url, StubServerFixture.User, StubServerFixture.Pass);
        // The info is asked for by the id taken from the list, so this call depends on the listing
        // succeeding.
        var info = await _stub.Api.GetSeriesInfoAsync(_stub.Url, StubServerFixture.User, StubServerFixture.Pass, series[0].SeriesId);

        Assert.Equal(new[] { "The Lighthouse Files", "Office Plants" }, series.Select(s => s.Name));
        Assert.Equal("2022-09-01", info!.Info!.ReleaseDate);
        Assert.Equal(new[] { 1, 2 }, info.Seasons!.Select(s => s.SeasonNumber));
        // Episodes are keyed by season number as text ("1", "2"), not by position in the seasons
        // array.
        Assert.Equal(new[] { 1, 2 }, info.Episodes!["1"].Select(e => e.EpisodeNum));
        Assert.Equal("00:46:30", info.Episodes["1"][1].Info!.Duration);
        Assert.EndsWith("/series/demo/demo123/3021.mp4",
            XtreamApiService.BuildSeriesStreamUrl(_stub.Url, "demo", "demo123", info.Episodes["2"][0].Id!, "mp4"));
    }

    [Fact]
    public void M3u_NameFollowsTheQuotedAttributesAndEntriesWithoutUrlAreDropped()
    {
        // Commas inside quoted attributes do not end the attribute part. The name is the text
        // after the first comma outside quotes, so Channel, One keeps its own comma.
        var channels = M3uService.Parse(
            "#EXTM3U\r\n#EXTINF:-1 tvg-logo=\"http://x/a,b.png\" group-title=\"News, World\",Channel, One\r\n" +
            "#EXTVLCOPT:http-user-agent=x\r\nhttp://h/1.ts\r\n#EXTINF:-1,Dangling\r\n");

        // The #EXTVLCOPT line between EXTINF and the url is skipped. The last EXTINF, with no url
        // after it, gives no channel, so exactly one channel remains.
        var channel = Assert.Single(channels);
        Assert.Equal("Channel, One", channel.Name);
        Assert.Equal("http://x/a,b.png", channel.StreamIcon);
        Assert.Equal("News, World", channel.CategoryId);
        Assert.Equal("http://h/1.ts", channel.StreamUrl);
    }
}
