using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SyroNex.Models;

/// <summary>
/// A favourite channel, movie or series (ItemType "channel", "movie", "series"), scoped to a playlist.
/// </summary>
public class Favorite
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }
    public int PlaylistId { get; set; }
    public string ItemType { get; set; } = string.Empty;
    public string ItemId { get; set; } = string.Empty;
    public string? Name { get; set; }
    public string? Icon { get; set; }
    public DateTime AddedAt { get; set; } = DateTime.UtcNow;
}
