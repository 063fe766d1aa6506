using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using HelloWolrd.ViewModels;
using HelloWolrd.Views;
using PluginInterface.Messages;
using System;

namespace HelloWolrd;

public class App : Application
{
    bool _inshutdown = false;
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);

        WeakReferenceMessenger.Default.Register<DarkModeMessage>(this, DarkModeHandler);
        WeakReferenceMessenger.Default.Register<ApplicationCommandMessage>(this, ApplicationCommandHandler);
    }

    private void ApplicationCommandHandler(object recipient, ApplicationCommandMessage message)
    {
        if (_inshutdown) return;
        switch (message.Value)
        {
            case ApplicationCommands.Shutdown:
                if (ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
                    return;
                _inshutdown = true;
                desktop.Shutdown();
                break;
            case ApplicationCommands.PluginControlShow:
                // The panel itself, as a BaseWindow, sends this when it closes; a closed window has no
                // PlatformImpl and is not shown again.
                if (ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop1 || desktop1.MainWindow.PlatformImpl == null)
                    return;
                desktop1.MainWindow.Show();
                break;
            case ApplicationCommands.PluginControlHide:
                if (ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop2)
                    return;
                desktop2.MainWindow.Hide();
                break;
        }
    }

    private void DarkModeHandler(object recipient, DarkModeMessage message)
    {
        if (Styles[0] is Avalonia.Themes.Fluent.FluentTheme)
            RequestedThemeVariant = message.Value;
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Setup the app's local message channel
            IMessenger localMessenger = new WeakReferenceMessenger();
            desktop.MainWindow = new MainWindow
            {
                UpperManagement = WeakReferenceMessenger.Default,
                Messenger = localMessenger,
            };
            desktop.MainWindow.DataContext = new MainWindowViewModel
            {
                UpperManagement = WeakReferenceMessenger.Default,
                Messenger = localMessenger,
            };
        }

        base.OnFrameworkInitializationCompleted();
    }
}

class Program
{
    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace();
}
