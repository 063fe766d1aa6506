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
using PluginInterface;
using PluginInterface.Messages;
using PluginInterface.ViewModels;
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

    static string Install(string name)
    {
        string path = Path.Combine(PluginFolder, name);
        File.Copy(ExamplePlugin(1), path);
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

    [AvaloniaFact]
    public void ScanListsAPluginOnceUnderItsGuidAndVersion()
    {
        string installed = Install("HelloPlugin.dll");
        // A library that holds no plugin, such as a plugin's dependency, is left out.
        string dependency = Path.Combine(PluginFolder, "PluginInterface.dll");
        File.Copy(typeof(IPlugin).Assembly.Location, dependency);
        var viewModel = NewViewModel();

        var plugin = Assert.Single(viewModel.Plugins);
        Assert.Equal("Hello Plugin", plugin.Name);
        Assert.Equal("Says hello and saves a line of text.", plugin.Description);
        Assert.Equal(Path.Combine(PluginFolder, plugin.GUID + "_1.0.0.0.dll"), plugin.Path);
        Assert.False(File.Exists(installed));

        // A cancelled install dialog rescans and changes nothing.
        AnswerFileOpen(viewModel, null);
        viewModel.OpenFile(null!);
        Assert.Same(plugin, Assert.Single(viewModel.Plugins));
        Assert.Equal(new[] { plugin.Path, dependency }.Order(), Directory.GetFiles(PluginFolder).Order());
    }

    [AvaloniaFact]
    public void InstallCopiesTheChosenFileAndListsIt()
    {
        var viewModel = NewViewModel();
        AnswerFileOpen(viewModel, ExamplePlugin(1));
        viewModel.OpenFile(null!);

        var plugin = Assert.Single(viewModel.Plugins);
        Assert.Equal("Hello Plugin", plugin.Name);
        Assert.True(File.Exists(plugin.Path));
        Assert.True(File.Exists(ExamplePlugin(1)));

        // The same file chosen again, while a copy of its name is in the folder.
        viewModel.OpenFile(null!);
        viewModel.OpenFile(null!);
        Assert.All(viewModel.Plugins, p => Assert.Equal("Hello Plugin", p.Name));

        // A file chosen in the plugin folder itself stays as it is.
        viewModel.Messenger.Unregister<FileOpenMessage>(viewModel);
        AnswerFileOpen(viewModel, plugin.Path);
        viewModel.OpenFile(null!);
        Assert.True(File.Exists(plugin.Path));
    }

    [AvaloniaFact]
    public void RunOpensTheSelectedPluginsWindow()
    {
        Install("HelloPlugin.dll");
        var viewModel = NewViewModel();
        Assert.False(viewModel.LaunchCommand.CanExecute(null));

        viewModel.SelectedPlugin = viewModel.Plugins[0];
        var opened = new List<Window>();
        using (Window.WindowOpenedEvent.AddClassHandler<Window>((window, _) => opened.Add(window)))
            viewModel.LaunchCommand.Execute(null);
        var pluginWindow = Assert.Single(opened);
        Assert.Equal("Hello Plugin", pluginWindow.Title);

        // The plugin's messages to the program reach the App.
        ((BaseViewModel)pluginWindow.DataContext!).ChangeThemeCommand.Execute("Dark");
        Assert.Equal(ThemeVariant.Dark, Application.Current!.ActualThemeVariant);

        // Run also works while the load context of the scan is not yet collected.
        var loaded = new List<Assembly>();
        AssemblyLoadEventHandler keep = (_, e) => loaded.Add(e.LoadedAssembly);
        AppDomain.CurrentDomain.AssemblyLoad += keep;
        viewModel = NewViewModel();
        AppDomain.CurrentDomain.AssemblyLoad -= keep;
        viewModel.SelectedPlugin = viewModel.Plugins[0];
        using (Window.WindowOpenedEvent.AddClassHandler<Window>((window, _) => opened.Add(window)))
            viewModel.LaunchCommand.Execute(null);
        Assert.Equal(2, opened.Count);
        GC.KeepAlive(loaded);
    }

    [AvaloniaFact]
    public void UninstallDeletesThePluginAtTheNextStart()
    {
        Install("HelloPlugin.dll");
        var viewModel = NewViewModel();
        var plugin = viewModel.SelectedPlugin = viewModel.Plugins[0];

        viewModel.DeleteFileCommand.Execute(null);
        Assert.Empty(viewModel.Plugins);
        // A rescan, here after a cancelled install, does not list it again.
        AnswerFileOpen(viewModel, null);
        viewModel.OpenFile(null!);
        Assert.Empty(viewModel.Plugins);
        // Closing the panel, as a window manager may, writes the queue.
        var window = Desktop.MainWindow!;
        window.DataContext = viewModel;
        window.Show();
        window.Close();
        Assert.Equal(new[] { plugin.Path }, File.ReadAllLines(Path.Combine(PluginFolder, "toDelete.txt")));

        Assert.Empty(NewViewModel().Plugins);
        Assert.Empty(Directory.GetFiles(PluginFolder));
    }

    [AvaloniaFact]
    public void AppAnswersThemeShowHideAndShutdownMessages()
    {
        var window = Desktop.MainWindow!;
        var viewModel = (MainWindowViewModel)window.DataContext!;
        window.Show();

        viewModel.ChangeThemeCommand.Execute("Dark");
        Assert.Equal(ThemeVariant.Dark, Application.Current!.ActualThemeVariant);
        viewModel.ChangeThemeCommand.Execute("Light");
        Assert.Equal(ThemeVariant.Light, Application.Current.ActualThemeVariant);

        WeakReferenceMessenger.Default.Send(new ApplicationCommandMessage(ApplicationCommands.PluginControlHide));
        Assert.False(window.IsVisible);
        viewModel.SelectNewPluginCommand.Execute(null);
        Assert.True(window.IsVisible);

        bool exited = false;
        Desktop.Exit += (_, _) => exited = true;
        viewModel.ExitCommand.Execute(null);
        Assert.True(exited);
    }

    [AvaloniaFact]
    public void OlderVersionOfOneGuidLeavesTheListWhileEqualVersionsStay()
    {
        Install("a.dll");
        Install("b.dll");
        var viewModel = NewViewModel();
        Assert.Equal(2, viewModel.Plugins.Count);

        AnswerFileOpen(viewModel, ExamplePlugin(2));
        viewModel.OpenFile(null!);
        Assert.Equal(new Version(2, 0, 0, 0), Assert.Single(viewModel.Plugins).Version);
        viewModel.OnClose();
        Assert.Equal(2, File.ReadAllLines(Path.Combine(PluginFolder, "toDelete.txt")).Length);
    }
}
