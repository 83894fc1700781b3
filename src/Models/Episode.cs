/*
 * Holds one episode's catalogue fields plus observable watched and resume state; the read-only
 * display values are computed from that state and refreshed through the change notifications
 * declared on each field.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SyroNex.Models;

public partial class Episode : ObservableObject
{
    public string Id { get; set; } = string.Empty;
    public int EpisodeNum { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? ContainerExtension { get; set; }
    public string? Plot { get; set; }
    public string? Duration { get; set; }
    public double Rating { get; set; }
    public string? Info { get; set; }
    public string? StreamUrl { get; set; }
    public string? Cover { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WatchedMenuText), nameof(HasProgress), nameof(TitleOpacity))]
    private bool _isWatched;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasProgress), nameof(ProgressPercent), nameof(ResumeText))]
    private long _resumePosition;

    /// <summary>
    /// A fully watched episode shows no progress even when a resume position is still stored.
    /// </summary>
    public bool HasProgress => ResumePosition > 0 && !IsWatched;

    public double TitleOpacity => IsWatched ? 0.6 : 1;

    public long DurationMs
    {
        get
        {
            if (string.IsNullOrWhiteSpace(Duration))
                return 0;
            // Duration is parsed as an invariant-culture time span, so "0:45:00" gives 2,700,000
            // ms; blank or unparseable text yields 0.
            return TimeSpan.TryParse(Duration, System.Globalization.CultureInfo.InvariantCulture, out var value)
                ? (long)value.TotalMilliseconds
                : 0;
        }
    }

    /// <summary>
    /// With a known length, 1,350,000 of 2,700,000 ms gives 50; with no usable length, any saved
    /// position shows a token 5 percent.
    /// </summary>
    public double ProgressPercent => DurationMs > 0
        ? Math.Clamp(ResumePosition * 100.0 / DurationMs, 0, 100)
        : ResumePosition > 0 ? 5 : 0;

    public string ResumeText => ResumePosition > 0
        ? $"Resume at {TimeSpan.FromMilliseconds(ResumePosition):h\\:mm\\:ss}"
        : "";

    public string WatchedMenuText => IsWatched ? "Mark as unwatched" : "Mark as watched";
}
