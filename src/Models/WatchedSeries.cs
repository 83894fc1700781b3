using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SyroNex.Models;

/// <summary>
/// A series marked as watched as a whole, scoped to a playlist.
/// </summary>
public class WatchedSeries
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }
    public int PlaylistId { get; set; }
    public int SeriesId { get; set; }
    public DateTime WatchedAt { get; set; } = DateTime.UtcNow;
}
