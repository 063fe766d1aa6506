/*
 * Actions that an ApplicationCommandMessage can request.
 */
namespace PluginInterface.Messages;

public enum ApplicationCommands
{
    Shutdown,
    PluginControlShow,
    PluginControlHide
}
