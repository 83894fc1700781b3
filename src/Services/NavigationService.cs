using System;
using Microsoft.UI.Xaml.Controls;

namespace SyroNex.Services;

/// <summary>
/// Page navigation in the main window's frame, which MainWindow hands over at start.
/// </summary>
public class NavigationService
{
    public Frame? Frame { get; set; }

    public bool CanGoBack => Frame?.CanGoBack == true;

    public bool NavigateTo(Type pageType, object? parameter = null) => Frame?.Navigate(pageType, parameter) == true;

    public bool GoBack()
    {
        if (!CanGoBack) return false;
        Frame!.GoBack();
        return true;
    }
}
