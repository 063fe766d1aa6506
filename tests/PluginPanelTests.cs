using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.Messaging;
using HelloWolrd.ViewModels;
using HelloWolrd.Views;
using PluginInterface.Messages;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(HelloWolrd.Tests.TestApp))]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerTest)]

namespace HelloWolrd.Tests;

public static class TestApp
{
    // Each test starts the real App, headless, as a program of its own: with the desktop lifetime
    // that Program gives it (headless has no public way to hand one in before the App starts), a
    // fresh, empty plugin folder, and no earlier App answering messages.
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).AfterPlatformServicesSetup(builder =>
        {
            if (builder.Instance != null)
                WeakReferenceMessenger.Default.UnregisterAll(builder.Instance);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            typeof(AppBuilder).GetField("_lifetime", BindingFlags.NonPublic | BindingFlags.Instance)!
                .SetValue(builder, new ClassicDesktopStyleApplicationLifetime());
        });
}

public class PluginPanelTests
{
    static ClassicDesktopStyleApplicationLifetime Desktop =>
        (ClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!;

    static string PluginFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HelloWorld", "Plugins");

    // The example plugin, built by this project at version 1.0.0 and 2.0.0.
    static string ExamplePlugin(int version) => Path.Combine(AppContext.BaseDirectory, "plugin" + version, "HelloPlugin.dll");

    static string Install(int version, string name)
    {
        string path = Path.Combine(PluginFolder, name);
        File.Copy(ExamplePlugin(version), path);
        return path;
    }

    // Joined as App joins the panel's view model.
    static MainWindowViewModel NewViewModel() =>
        new() { UpperManagement = WeakReferenceMessenger.Default, Messenger = new WeakReferenceMessenger() };

    // Answers the view model's FileOpenMessage as MainWindow does with its dialog; null is a cancel.
    static void AnswerFileOpen(MainWindowViewModel viewModel, string? file) =>
        viewModel.Messenger.Register<FileOpenMessage>(viewModel, (_, message) => message.Reply(file == null ? null! : new[] { file }));

    [AvaloniaFact]
    public void StartUpJoinsThePanelWindowAndItsViewModel()
    {
        var window = Assert.IsType<MainWindow>(Desktop.MainWindow);
        var viewModel = Assert.IsType<MainWindowViewModel>(window.DataContext);
        Assert.Same(window.Messenger, viewModel.Messenger);
        Assert.Same(WeakReferenceMessenger.Default, viewModel.UpperManagement);
        Assert.Same(viewModel.Plugins, window.FindControl<ListBox>("pluginList")!.ItemsSource);
        Assert.True(Directory.Exists(PluginFolder));
    }
}
