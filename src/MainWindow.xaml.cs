using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using SyroNex.Services;
using SyroNex.ViewModels;
using SyroNex.Views;

namespace SyroNex;

public sealed partial class MainWindow : Window
{
    private static readonly Dictionary<string, Type> Pages = new()
    {
        ["home"] = typeof(HomePage),
        ["livetv"] = typeof(LiveTvPage),
        ["movies"] = typeof(VodPage),
        ["series"] = typeof(SeriesPage),
        ["playlists"] = typeof(PlaylistsPage),
        ["settings"] = typeof(SettingsPage)
    };

    private readonly NavigationService _navigationService;

    public MainWindow()
    {
        InitializeComponent();
        Title = App.Services.GetRequiredService<MainViewModel>().Title;
        _navigationService = App.Services.GetRequiredService<NavigationService>();
        _navigationService.Frame = ContentFrame;
        ContentFrame.Navigated += ContentFrame_Navigated;
    }

    public NavigationView GetNavigationView() => NavView;

    private void NavView_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
    {
        // Selecting the item of the page already showing (from code, or to follow the frame) opens no second copy.
        if (args.SelectedItem is NavigationViewItem { Tag: string tag } && Pages.TryGetValue(tag, out var page)
            && ContentFrame.CurrentSourcePageType != page)
            _navigationService.NavigateTo(page);
    }

    private void NavView_BackRequested(NavigationView sender, NavigationViewBackRequestedEventArgs args) =>
        _navigationService.GoBack();

    /// <summary>
    /// The menu follows the page shown; a page without an item (details, player, add playlist) clears
    /// the selection, so any item can be chosen from there.
    /// </summary>
    private void ContentFrame_Navigated(object sender, NavigationEventArgs e)
    {
        NavView.IsBackEnabled = ContentFrame.CanGoBack;
        NavView.SelectedItem = NavView.MenuItems.Concat(NavView.FooterMenuItems).OfType<NavigationViewItem>()
            .FirstOrDefault(i => i.Tag is string tag && Pages[tag] == e.SourcePageType);
    }
}
