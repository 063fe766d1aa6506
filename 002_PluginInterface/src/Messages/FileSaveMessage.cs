/*
 * Request whose reply is a task yielding one chosen save path.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace PluginInterface.Messages
{
    public class FileSaveMessage : AsyncRequestMessage<string>
    {
        public string test { get; set; }
    }
}
