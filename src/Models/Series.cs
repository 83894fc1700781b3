/*
 * Holds a series' listing and detail fields, its seasons, and observable favourite and watched
 * flags that drive the menu labels and poster dimming; unlike Movie and Episode it tracks no
 * resume position or progress.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SyroNex.Models;

public partial class Series : ObservableObject
{
    public int SeriesId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Cover { get; set; }
    public string? Plot { get; set; }
    public string? Cast { get; set; }
    public string? Director { get; set; }
    public string? Genre { get; set; }
    public string? ReleaseDate { get; set; }
    public double Rating { get; set; }
    public string? Rating5Based { get; set; }
    public string? Backdrop { get; set; }
    public string? YoutubeTrailer { get; set; }
    public string? CategoryId { get; set; }
    public string? CategoryName { get; set; }
    public string? LastModified { get; set; }
    /// <summary>
    /// Starts as an empty list so callers can add or enumerate seasons without a null check.
    /// </summary>
    public List<Season> Seasons { get; set; } = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FavoriteMenuText))]
    private bool _isFavorite;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WatchedMenuText), nameof(PosterOpacity))]
    private bool _isWatched;

    /// <summary>
    /// Watched series use the same 45 percent dimming as movie posters.
    /// </summary>
    public double PosterOpacity => IsWatched ? 0.45 : 1.0;

    public string FavoriteMenuText => IsFavorite ? "Remove from favorites" : "Add to favorites";

    public string WatchedMenuText => IsWatched ? "Mark as unwatched" : "Mark as watched";
}
