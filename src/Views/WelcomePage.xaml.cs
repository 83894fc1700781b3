/*
 * Code-behind for a start page whose only action sends the user to the add-playlist page through
 * the shared NavigationService, passing no parameter.
 */
using SyroNex.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SyroNex.Views;

public sealed partial class WelcomePage : Page
{
    public WelcomePage()
    {
        InitializeComponent();
    }

    private void BtnAddPlaylist_Click(object sender, RoutedEventArgs e)
    {
        var nav = App.Services.GetRequiredService<NavigationService>();
        nav.NavigateTo(typeof(AddPlaylistPage), null);
    }
}
