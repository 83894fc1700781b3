/*
 * Manages the app's display language. Initialize or ChangeLanguage records the language, sets the
 * Windows primary language override and then fetches a fresh resource loader. GetString looks keys
 * up through that loader and falls back to returning the key itself.
 */
using SyroNex.Models;
using Windows.ApplicationModel.Resources;
using Windows.Globalization;

namespace SyroNex.Services;

public class LocalizationService
{
    /// <summary>
    /// Stays null until a loader is fetched successfully, so GetString returns keys unchanged until
    /// then.
    /// </summary>
    private ResourceLoader? _resourceLoader;
    public string CurrentLanguage { get; private set; } = "en-US";

    public void Initialize(string language)
    {
        CurrentLanguage = language;
        try
        {
            // If either step throws, the error is swallowed: CurrentLanguage has already changed,
            // but the previous loader stays.
            ApplicationLanguages.PrimaryLanguageOverride = language;
            _resourceLoader = ResourceLoader.GetForViewIndependentUse();
        }
        catch { }
    }

    public string GetString(string key)
    {
        try
        {
            // A null loader or a null lookup result both yield the key.
            return _resourceLoader?.GetString(key) ?? key;
        }
        catch
        {
            return key;
        }
    }

    /// <summary>
    /// Repeats the steps of Initialize.
    /// </summary>
    public void ChangeLanguage(string language)
    {
        CurrentLanguage = language;
        try
        {
            ApplicationLanguages.PrimaryLanguageOverride = language;
            _resourceLoader = ResourceLoader.GetForViewIndependentUse();
        }
        catch { }
    }

    public static List<LanguageOption> GetAvailableLanguages()
    {
        return new List<LanguageOption>
        {
            new("en-US", "English"),
            new("tr", "Türkçe"),
            new("de", "Deutsch"),
            new("fr", "Français"),
            new("es", "Español"),
            new("it", "Italiano"),
            new("ru", "Русский"),
            new("ar", "العربية"),
            new("fa", "فارسی"),
            new("he", "עברית"),
        };
    }
}
