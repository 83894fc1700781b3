/*
 * A season of a series with its episodes; Episodes starts as an empty list.
 */
using System.Collections.Generic;

namespace SyroNex.Models;

public class Season
{
    public int SeasonNumber { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Cover { get; set; }
    public string? AirDate { get; set; }
    public int EpisodeCount { get; set; }
    public List<Episode> Episodes { get; set; } = new();
}
