/*
 * Message carrying the theme variant to switch to; BaseViewModel.ChangeTheme sends it.
 */
using Avalonia.Styling;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace PluginInterface.Messages;

public class DarkModeMessage : ValueChangedMessage<ThemeVariant>
{
    public DarkModeMessage(ThemeVariant value) : base(value)
    {
        
    }
}
