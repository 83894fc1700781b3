/*
 * A category entry for the lists. CategoryId "all" and "favorites" mark the two special entries,
 * and setting Count also notifies Name.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SyroNex.Models;

public partial class Category : ObservableObject
{
    public string CategoryId { get; set; } = string.Empty;
    public string CategoryName { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Name))]
    private int _count;

    public bool IsAll => CategoryId == "all";
    public bool IsFavorites => CategoryId == "favorites";

    /// <summary>
    /// The text the category lists show, e.g. "News (12)".
    /// </summary>
    public string Name => $"{CategoryName} ({Count})";
}
