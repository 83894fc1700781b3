/*
 * Edits a playlist's fields through a view model resolved from the app's services. Each text box
 * and the type combo write their value into the view model when they change. Every PropertyChanged
 * event redraws the whole page from the view model through UpdateUI, so the page shows the view
 * model's values rather than keeping its own copy. SetText skips writes that would not change a
 * box, which keeps this two-way loop from disturbing the text being typed. The buttons only run
 * the view model's commands.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using SyroNex.Models;
using SyroNex.ViewModels;

namespace SyroNex.Views;

/// <summary>
/// Adds a playlist, or edits the one passed as navigation parameter. The fields write to the view model
/// as they change, and every view model change (a detected Xtream URL, a suggested name, the status) is
/// shown again.
/// </summary>
public sealed partial class AddPlaylistPage : Page
{
    private readonly AddPlaylistViewModel _viewModel;

    public AddPlaylistPage()
    {
        InitializeComponent();
        _viewModel = App.Services.GetRequiredService<AddPlaylistViewModel>();
        // Any property change redraws every field, not only the one that changed. If the view
        // model raises PropertyChanged for text just typed, that text comes back here and SetText
        // absorbs it.
        _viewModel.PropertyChanged += (_, _) => UpdateUI();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        if (e.Parameter is Playlist playlist)
            _viewModel.LoadPlaylist(playlist);
        // This runs without a playlist too, so a new playlist starts from the view model's current
        // values.
        UpdateUI();
    }

    private void UpdateUI()
    {
        TitleText.Text = _viewModel.PageTitle;
        var isM3u = _viewModel.SelectedType == "m3u";
        // Setting the index can raise TypeCombo_SelectionChanged, which writes the item's Tag back
        // to SelectedType.
        TypeCombo.SelectedIndex = isM3u ? 1 : 0;
        XtreamPanel.Visibility = isM3u ? Visibility.Collapsed : Visibility.Visible;
        M3uBox.Visibility = isM3u ? Visibility.Visible : Visibility.Collapsed;
        SetText(NameBox, _viewModel.Name);
        SetText(ServerBox, _viewModel.ServerUrl);
        SetText(UsernameBox, _viewModel.Username);
        SetText(PasswordText, _viewModel.Password);
        SetText(M3uBox, _viewModel.M3uUrl);

        LoadingRing.IsActive = _viewModel.IsLoading;
        // Both buttons stay disabled while IsLoading is true, so neither command can be started
        // again from them until it clears.
        BtnTest.IsEnabled = BtnSave.IsEnabled = !_viewModel.IsLoading;
        // The bar opens only when there is a message. While IsError is false, the message is shown
        // as a success.
        StatusBar.IsOpen = !string.IsNullOrEmpty(_viewModel.StatusMessage);
        StatusBar.Message = _viewModel.StatusMessage ?? "";
        StatusBar.Severity = _viewModel.IsError ? InfoBarSeverity.Error : InfoBarSeverity.Success;
    }

    /// <summary>
    /// Only a different text is written, so the caret stays where the user is typing.
    /// </summary>
    private static void SetText(TextBox box, string text)
    {
        if (box.Text != text) box.Text = text;
    }

    private void TypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only an item whose Tag is a string changes the type; any other selection is ignored.
        if (TypeCombo.SelectedItem is ComboBoxItem { Tag: string type })
            _viewModel.SelectedType = type;
    }

    private void NameBox_TextChanged(object sender, TextChangedEventArgs e) => _viewModel.Name = NameBox.Text;

    private void ServerBox_TextChanged(object sender, TextChangedEventArgs e) => _viewModel.ServerUrl = ServerBox.Text;

    private void UsernameBox_TextChanged(object sender, TextChangedEventArgs e) => _viewModel.Username = UsernameBox.Text;

    private void PasswordText_TextChanged(object sender, TextChangedEventArgs e) => _viewModel.Password = PasswordText.Text;

    private void M3uBox_TextChanged(object sender, TextChangedEventArgs e) => _viewModel.M3uUrl = M3uBox.Text;

    private async void BtnTest_Click(object sender, RoutedEventArgs e) => await _viewModel.TestConnectionCommand.ExecuteAsync(null);

    private async void BtnSave_Click(object sender, RoutedEventArgs e) => await _viewModel.SaveCommand.ExecuteAsync(null);

    private void BtnCancel_Click(object sender, RoutedEventArgs e) => _viewModel.CancelCommand.Execute(null);
}
