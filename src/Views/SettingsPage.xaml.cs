/*
 * Mirrors a SettingsViewModel: loading copies language, buffer size, hardware acceleration and
 * version into the controls, and each control's change handler writes back. The buffer is held in
 * milliseconds and shown in whole seconds. Reset runs the view model's reset command, then sets
 * the controls to fixed values, and those changes pass back through the handlers.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Extensions.DependencyInjection;
using SyroNex.ViewModels;

namespace SyroNex.Views
{
    public sealed partial class SettingsPage : Page
    {
        private SettingsViewModel? _viewModel;

        public SettingsPage()
        {
            this.InitializeComponent();
            _viewModel = App.Services.GetRequiredService<SettingsViewModel>();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel == null) return;

            LanguageCombo.ItemsSource = _viewModel.Languages;
            // If no language code matches, the combo stays unselected. A match raises
            // SelectionChanged, which writes the same code back.
            for (int i = 0; i < _viewModel.Languages.Count; i++)
            {
                if (_viewModel.Languages[i].Code == _viewModel.SelectedLanguage)
                {
                    LanguageCombo.SelectedIndex = i;
                    break;
                }
            }

            BufferSlider.Value = _viewModel.BufferSize;
            // Integer division truncates: 5500 shows as "5s".
            BufferText.Text = $"{_viewModel.BufferSize / 1000}s";

            HwAccelToggle.IsOn = _viewModel.HardwareAcceleration;
            VersionText.Text = $"Version {_viewModel.AppVersion}";
        }

        private void LanguageCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_viewModel != null && LanguageCombo.SelectedItem is Services.LanguageOption option)
            {
                _viewModel.SelectedLanguage = option.Code;
            }
        }

        private void BufferSlider_ValueChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
        {
            // Handlers can fire during InitializeComponent, before _viewModel is assigned, and
            // this check skips them.
            if (_viewModel != null)
            {
                var value = (int)e.NewValue;
                _viewModel.BufferSize = value;
                if (BufferText != null)
                    BufferText.Text = $"{value / 1000}s";
            }
        }

        private void HwAccelToggle_Toggled(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.HardwareAcceleration = HwAccelToggle.IsOn;
            }
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.ResetSettingsCommand.Execute(null);
                // Each assignment that changes a control's value raises its change handler, which
                // writes that value to the view model again.
                LanguageCombo.SelectedIndex = 0;
                BufferSlider.Value = 5000;
                HwAccelToggle.IsOn = true;
            }
        }
    }
}
