// Stand-in for LiveChatBindingAndroid.Models.NewMessageModel of the live-chat Android binding library (not served here):
// LiveChatActivity names it in its OnNewMessage method and reads nothing from it.
namespace LiveChatBindingAndroid.Models
{
    /// <summary>
    /// A new chat message; the stand-in chat window has none to report.
    /// </summary>
    public sealed class NewMessageModel
    {
    }
}
