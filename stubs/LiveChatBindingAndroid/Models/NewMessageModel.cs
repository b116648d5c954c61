// Stand-in for LiveChatBindingAndroid.Models.NewMessageModel of the LiveChat chat-window Android binding (not served).
namespace LiveChatBindingAndroid.Models
{
    /// <summary>
    /// A message the chat page reported as new; the app reads nothing from it.
    /// </summary>
    public sealed class NewMessageModel
    {
    }
}
