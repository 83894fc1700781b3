using System.IO;
using System.Text.Json;

namespace SyroNex.Services;

/// <summary>
/// The user's settings, kept in settings.json in the data folder; every change is saved at once.
/// </summary>
public class SettingsService
{
    private readonly string _path;
    private readonly SettingsData _data;

    public SettingsService(string dataFolder)
    {
        _path = Path.Combine(dataFolder, "settings.json");
        _data = File.Exists(_path)
            ? JsonSerializer.Deserialize<SettingsData>(File.ReadAllText(_path)) ?? new SettingsData()
            : new SettingsData();
    }

    public int DefaultPlaylistId
    {
        get => _data.DefaultPlaylistId;
        set { _data.DefaultPlaylistId = value; Save(); }
    }

    public string Language
    {
        get => _data.Language;
        set { _data.Language = value; Save(); }
    }

    /// <summary>
    /// Milliseconds.
    /// </summary>
    public int BufferSize
    {
        get => _data.BufferSize;
        set { _data.BufferSize = value; Save(); }
    }

    public bool HardwareAcceleration
    {
        get => _data.HardwareAcceleration;
        set { _data.HardwareAcceleration = value; Save(); }
    }

    private void Save() => File.WriteAllText(_path, JsonSerializer.Serialize(_data));

    private class SettingsData
    {
        public int DefaultPlaylistId { get; set; }
        public string Language { get; set; } = "en-US";
        public int BufferSize { get; set; } = 5000;
        public bool HardwareAcceleration { get; set; } = true;
    }
}
