/*
 * Example module for the Plugin Panel. Its window is a BaseWindow whose buttons use what
 * PluginInterface offers: the theme, showing the panel, exiting, and a save request that the
 * window answers with its dialog.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using PluginInterface;
using PluginInterface.Messages;
using PluginInterface.ViewModels;
using PluginInterface.Views;

namespace HelloPlugin;

/// <summary>
/// Implements the host's module interface; the panel reads Name, Description, Guid and Version from
/// it and calls Factory for each launch.
/// </summary>
public class HelloPlugin : IPlugin
{
    public string Name => "Hello Plugin";
    public string Description => "Says hello and saves a line of text.";
    /// <summary>
    /// A fixed GUID ties every build of this module together, so the panel keeps only the newest
    /// version under it.
    /// </summary>
    public Guid Guid => new Guid("482d87c6-ff1b-43a5-8870-1160a3e9527d");
    /// <summary>
    /// Read from the assembly, so the 1.0.0 and 2.0.0 builds differ.
    /// </summary>
    public Version Version => typeof(HelloPlugin).Assembly.GetName().Version!;

    public Window Factory(IMessenger localMessenger, IMessenger globalMessenger)
    {
        // Gets the same two messengers as the window, so the view model's messages reach the
        // window's handlers.
        var viewModel = new HelloViewModel { UpperManagement = globalMessenger, Messenger = localMessenger };
        return new BaseWindow
        {
            Title = Name,
            Width = 420,
            Height = 100,
            UpperManagement = globalMessenger,
            Messenger = localMessenger,
            DataContext = viewModel,
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 10,
                Children =
                {
                    new Button { Content = "Dark", Command = viewModel.ChangeThemeCommand, CommandParameter = "Dark" },
                    new Button { Content = "Light", Command = viewModel.ChangeThemeCommand, CommandParameter = "Light" },
                    new Button { Content = "Plugins", Command = viewModel.SelectNewPluginCommand },
                    new Button { Content = "Save", Command = viewModel.SaveCommand },
                    new Button { Content = "Exit", Command = viewModel.ExitCommand },
                },
            },
        };
    }
}

public partial class HelloViewModel : BaseViewModel
{
    /// <summary>
    /// Generates SaveCommand, which the Save button binds to.
    /// </summary>
    [RelayCommand]
    private async Task Save()
    {
        // The window answers with its save dialog; null means the dialog was cancelled, so nothing
        // is written.
        string? path = await Messenger.Send(new FileSaveMessage());
        // Overwrites any existing file with "Hello from HelloPlugin" and a newline.
        if (path != null)
            File.WriteAllText(path, "Hello from " + nameof(HelloPlugin) + Environment.NewLine);
    }
}
