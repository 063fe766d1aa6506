/*
 * Base window for plugins that answers file dialog requests arriving on its Messenger. Assigning
 * Messenger in an initializer registers the open and save handlers at once, so it is meant to be
 * set a single time, before any request is sent. On close the window asks the host through
 * UpperManagement to show the plugin control again. It then unregisters its own handlers and those
 * of a BaseViewModel data context.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using PluginInterface.Messages;
using PluginInterface.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;

namespace PluginInterface.Views;

public class BaseWindow : Window

{
    private IMessenger _messenger;

    public IMessenger Messenger
    {
        get { return _messenger; }
        init
        {
            _messenger = value;
            SetMessageHandlers();
        }
    }

    public IMessenger UpperManagement { get; init; }
    
    
    public BaseWindow()
    {
        
    }
    
    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        UpperManagement.Send(new ApplicationCommandMessage(ApplicationCommands.PluginControlShow));
        ClearMessageHandlers();
    }
    
    protected virtual void SetMessageHandlers()
    {
        Messenger.Register<FileOpenMessage>(this, OpenFileHandler);
        Messenger.Register<FileSaveMessage>(this, SaveFileHandler);
    }

    protected virtual void ClearMessageHandlers()
    {
        Messenger.UnregisterAll(this);
        (DataContext as BaseViewModel)?.ClearMessageHandlers();
    }
    
    private void OpenFileHandler(object recipient, FileOpenMessage message)
    {
        var openFile = new OpenFileDialog();
        // Replies with the dialog's pending task instead of awaiting it, so the requester awaits
        // the user's choice.
        message.Reply(openFile.ShowAsync(this));
    }

    private void SaveFileHandler(object recipient, FileSaveMessage message)
    {
        var saveFile = new SaveFileDialog();
        message.Reply(saveFile.ShowAsync(this));
    }
        
    
    
}
