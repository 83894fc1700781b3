/*
 * Exposes two observable values, a loading flag and a display title, and keeps the navigation and
 * settings services passed to its constructor.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyroNex.Services;

namespace SyroNex.ViewModels;

public partial class MainViewModel : ObservableObject
{
    private readonly NavigationService _navigationService;
    private readonly SettingsService _settingsService;

    /// <summary>
    /// The toolkit generates a public IsLoading property from this field that raises change
    /// notifications on each set.
    /// </summary>
    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string _title = "Fendevel iPTV Player";

    public MainViewModel(NavigationService navigationService, SettingsService settingsService)
    {
        _navigationService = navigationService;
        _settingsService = settingsService;
    }
}
