/*
 * Contract for a plugin: identifying metadata and a factory that builds its window wired to two
 * messengers.
 */
using CommunityToolkit.Mvvm.Messaging;
using Avalonia.Controls;
namespace PluginInterface;


public interface IPlugin
{
    string Name { get;}
    string Description { get; }
    Guid Guid { get; }
    Version Version { get; }

    Window Factory(IMessenger localMessenger,IMessenger globalMessenger);
}
