/*
 * Holds a movie's listing and detail fields plus observable favourite, watched, resume and length
 * state, from which menu labels, poster dimming and progress are computed; each observable field
 * raises notifications for the derived properties that read it.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SyroNex.Models;

public partial class Movie : ObservableObject
{
    public int StreamId { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Num { get; set; }
    public string? StreamIcon { get; set; }
    public string? CategoryId { get; set; }
    public string? CategoryName { get; set; }
    public string? ContainerExtension { get; set; }
    public double Rating { get; set; }
    public string? Rating5Based { get; set; }
    public string? Added { get; set; }
    public string? StreamUrl { get; set; }

    public string? Plot { get; set; }
    public string? Cast { get; set; }
    public string? Director { get; set; }
    public string? Genre { get; set; }
    public string? ReleaseDate { get; set; }
    public string? Duration { get; set; }
    public string? YoutubeTrailer { get; set; }
    public string? Backdrop { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FavoriteMenuText))]
    private bool _isFavorite;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WatchedMenuText), nameof(PosterOpacity), nameof(HasProgress))]
    private bool _isWatched;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasProgress), nameof(ProgressPercent))]
    private long _resumePosition;

    /// <summary>
    /// Unlike Episode, the length here is a stored millisecond value set directly rather than
    /// parsed from Duration, so ProgressPercent depends only on it and ResumePosition.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ProgressPercent))]
    private long _durationMs;

    public bool HasProgress => ResumePosition > 0 && !IsWatched;

    /// <summary>
    /// A resume position of 600,000 ms in a 6,000,000 ms movie gives 10; with DurationMs at 0, any
    /// saved position shows 5.
    /// </summary>
    public double ProgressPercent => DurationMs > 0
        ? Math.Clamp(ResumePosition * 100.0 / DurationMs, 0, 100)
        : ResumePosition > 0 ? 5 : 0;

    /// <summary>
    /// Watched movies are drawn at 45 percent opacity so they stand apart from unwatched ones.
    /// </summary>
    public double PosterOpacity => IsWatched ? 0.45 : 1.0;

    public string FavoriteMenuText => IsFavorite ? "Remove from favorites" : "Add to favorites";

    public string WatchedMenuText => IsWatched ? "Mark as unwatched" : "Mark as watched";
}
