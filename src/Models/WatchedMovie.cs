using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SyroNex.Models;

/// <summary>
/// Local resume bookmark for a movie. <see cref="ResumePosition"/> is the
/// position in milliseconds.
/// </summary>
public class WatchedMovie
{
    /// <summary>
    /// Assigned by the database on insert, so new rows leave it at 0.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    public int PlaylistId { get; set; }

    public int StreamId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string? StreamIcon { get; set; }

    public bool IsWatched { get; set; }

    public long ResumePosition { get; set; }

    public long Duration { get; set; }

    /// <summary>
    /// Set only when the object is created. An update must assign it again to refresh the time.
    /// </summary>
    public DateTime WatchedAt { get; set; } = DateTime.UtcNow;
}
