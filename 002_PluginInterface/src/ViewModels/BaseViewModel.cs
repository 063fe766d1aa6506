/*
 * Base view model for plugin windows, holding Messenger for the plugin's own traffic and
 * UpperManagement for requests to the host. Its generated commands send ApplicationCommandMessage
 * or DarkModeMessage over UpperManagement, so that messenger must be set before any command runs.
 * BaseWindow calls ClearMessageHandlers when its window closes, dropping this instance's
 * registrations on Messenger.
 */
using System.Net.Mime;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using PluginInterface.Messages;


namespace PluginInterface.ViewModels;

public abstract partial class BaseViewModel : ObservableObject
{
    [ObservableProperty]
    protected ThemeVariant mode;

    public IMessenger Messenger { get; init; }
    public IMessenger UpperManagement { get; init; }

    
    [RelayCommand(CanExecute = nameof(CanExit))]
    protected void SelectNewPlugin()
    {
        UpperManagement.Send(new ApplicationCommandMessage(ApplicationCommands.PluginControlShow));
    }

    /// <summary>
    /// True only when an application exists and uses a classic desktop lifetime; with no current
    /// application the null-conditional check yields false.
    /// </summary>
    public bool IsApplication()
    {
        var app = Application.Current;
        return (app?.ApplicationLifetime is ClassicDesktopStyleApplicationLifetime);
    }
    
    protected virtual void SetMessageHandlers()
    {
    }

    public virtual void ClearMessageHandlers()
    {
        Messenger.UnregisterAll(this);
    }

    [RelayCommand(CanExecute = nameof(CanExit))]
    protected void Exit()
    {
        UpperManagement.Send(new ApplicationCommandMessage(ApplicationCommands.Shutdown));
    }

    protected bool CanExit() => true;
    
    
    [RelayCommand]
    public void ChangeTheme(string mode)
    {
        // Only the exact strings "Dark" and "Light" send a message; any other value, including
        // null, does nothing.
        switch (mode)
        {
            case "Dark":
                UpperManagement.Send(new DarkModeMessage(ThemeVariant.Dark));
                break;
            case "Light":
                UpperManagement.Send(new DarkModeMessage(ThemeVariant.Light));
                break;
        }
    }
    
    
}
