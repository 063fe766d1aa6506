/*
 * Request whose reply is a task yielding the selected file paths.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace PluginInterface.Messages
{
    public class FileOpenMessage : AsyncRequestMessage<string[]>
    {
        public string test { get; set; }
    }
}
