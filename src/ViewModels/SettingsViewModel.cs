/*
 * Exposes the language, buffer size and hardware acceleration settings for binding. Values are
 * seeded from SettingsService at construction, and each later change is written straight back
 * through the toolkit-generated change hooks. A language change is also passed to
 * LocalizationService, and ResetSettings assigns defaults through the generated properties so the
 * same write-back runs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using SyroNex.Services;

namespace SyroNex.ViewModels
{
    public partial class SettingsViewModel : ObservableObject
    {
        private readonly SettingsService _settingsService;
        private readonly LocalizationService _localizationService;
        
        public ObservableCollection<LanguageOption> Languages { get; } = new();

        [ObservableProperty]
        private string _selectedLanguage;

        [ObservableProperty]
        private int _bufferSize;

        [ObservableProperty]
        private bool _hardwareAcceleration;

        [ObservableProperty]
        private string _appVersion = "1.0.0";

        public SettingsViewModel(SettingsService settingsService, LocalizationService localizationService)
        {
            _settingsService = settingsService;
            _localizationService = localizationService;

            // Assigns the backing fields directly, so the generated setters and their change hooks
            // don't fire during construction and nothing is written back or re-localized.
            _selectedLanguage = settingsService.Language;
            _bufferSize = settingsService.BufferSize;
            _hardwareAcceleration = settingsService.HardwareAcceleration;

            foreach (var lang in LocalizationService.GetAvailableLanguages())
            {
                Languages.Add(lang);
            }
        }

        partial void OnSelectedLanguageChanged(string value)
        {
            _settingsService.Language = value;
            _localizationService.ChangeLanguage(value);
        }

        partial void OnBufferSizeChanged(int value)
        {
            _settingsService.BufferSize = value;
        }

        partial void OnHardwareAccelerationChanged(bool value)
        {
            _settingsService.HardwareAcceleration = value;
        }
        
        [CommunityToolkit.Mvvm.Input.RelayCommand]
        private void ResetSettings()
        {
            // Logic to reset to defaults
            SelectedLanguage = "en-US";
            BufferSize = 5000;
            HardwareAcceleration = true;
        }
    }
}
