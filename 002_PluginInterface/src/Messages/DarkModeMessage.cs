using Avalonia.Themes.Fluent;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace PluginInterface.Messages;

public class DarkModeMessage : ValueChangedMessage<FluentThemeMode>
{
    public DarkModeMessage(FluentThemeMode value) : base(value)
    {
        
    }
}
