/*
 * Message carrying an ApplicationCommands value, sent over a messenger to ask for an
 * application-level action.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace PluginInterface.Messages;

public class ApplicationCommandMessage : ValueChangedMessage<ApplicationCommands>
{
    public ApplicationCommandMessage(ApplicationCommands value) : base(value)
    {
        
    }
}
