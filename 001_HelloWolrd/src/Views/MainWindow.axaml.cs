/*
 * Main window of the app, a BaseWindow that tells its view model when it has closed.
 */
using System;
using System.Reflection.Metadata;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using HelloWolrd.ViewModels;
using PluginInterface;
using CommunityToolkit.Mvvm.ComponentModel;
using PluginInterface.Messages;
using PluginInterface.Views;

namespace HelloWolrd.Views;

public partial class MainWindow : BaseWindow
{
    public MainWindow() : base()
    {
        InitializeComponent(true);
    }

    protected override void OnClosed(EventArgs e)
    {
        // The base close handling runs first, and OnClose is skipped when DataContext is null or
        // not a MainWindowViewModel.
        base.OnClosed(e);
        (DataContext as MainWindowViewModel)?.OnClose();
    }
}
