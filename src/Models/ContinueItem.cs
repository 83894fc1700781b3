using System;

namespace SyroNex.Models;

/// <summary>
/// A movie or an episode with a saved resume point that is not watched yet.
/// </summary>
public class ContinueItem
{
    public bool IsEpisode { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Cover { get; set; }
    /// <summary>
    /// The movie's stream id, or the episode's series id.
    /// </summary>
    public int ItemId { get; set; }
    public string? EpisodeId { get; set; }
    public int SeasonNumber { get; set; }
    public int EpisodeNumber { get; set; }
    public string? StreamUrl { get; set; }
    public long ResumePosition { get; set; }
    public DateTime WatchedAt { get; set; }
}
