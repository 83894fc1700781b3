/*
 * Checks how Episode and Movie derive duration, percentage and whether progress shows, including
 * an unparsable duration, a position past the end and a watched item.
 */
using SyroNex.Models;

namespace SyroNex.Tests;

public class ModelTests
{
    [Fact]
    public void Episode_ProgressFollowsItsDurationText()
    {
        // 01:30:00 is 5400000 ms. A position of 2700000 is half of that, giving 50 percent and the
        // text 0:45:00.
        var episode = new Episode { Duration = "01:30:00", ResumePosition = 2_700_000 };
        Assert.Equal((5_400_000L, 50.0, true), (episode.DurationMs, episode.ProgressPercent, episode.HasProgress));
        Assert.Equal("Resume at 0:45:00", episode.ResumeText);

        // 9000000 is past the 5400000 end, and the percentage is capped at 100.
        episode.ResumePosition = 9_000_000;
        Assert.Equal(100, episode.ProgressPercent);

        // An unparsable duration gives 0 ms, and progress then shows 5 percent, the same as a
        // movie with no duration.
        episode.Duration = "soon";
        Assert.Equal((0L, 5.0), (episode.DurationMs, episode.ProgressPercent));

        episode.IsWatched = true;
        Assert.False(episode.HasProgress);
    }

    [Fact]
    public void Movie_ProgressFollowsItsStoredDuration()
    {
        var movie = new Movie { ResumePosition = 30_000 };
        Assert.Equal(5, movie.ProgressPercent);

        var changed = new List<string?>();
        movie.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        movie.DurationMs = 60_000;
        Assert.Contains(nameof(Movie.ProgressPercent), changed);
        Assert.Equal(50, movie.ProgressPercent);

        movie.IsWatched = true;
        Assert.False(movie.HasProgress);
    }
}
