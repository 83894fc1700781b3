using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SyroNex.Models;

/// <summary>
/// A provider account: Type "xtream" uses ServerUrl, Username and Password; Type "m3u" uses M3uUrl.
/// </summary>
public class Playlist
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Type { get; set; } = "xtream";

    public string? ServerUrl { get; set; }

    public string? M3uUrl { get; set; }

    public string? Username { get; set; }

    public string? Password { get; set; }

    public bool IsDefault { get; set; }

    /// <summary>
    /// The line the playlist list shows under the name, e.g. "Xtream Codes · Default".
    /// </summary>
    public string Description => (Type == "m3u" ? "M3U" : "Xtream Codes") + (IsDefault ? " · Default" : "");
}
