using CommunityToolkit.Mvvm.ComponentModel;

namespace SyroNex.Models;

public partial class Channel : ObservableObject
{
    /// <summary>
    /// The favourite key: the Xtream stream id as text, or the stream URL for an M3U entry.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? StreamIcon { get; set; }
    public string? CategoryId { get; set; }
    public string StreamUrl { get; set; } = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FavoriteMenuText))]
    private bool _isFavorite;

    public string FavoriteMenuText => IsFavorite ? "Remove from favorites" : "Add to favorites";
}
