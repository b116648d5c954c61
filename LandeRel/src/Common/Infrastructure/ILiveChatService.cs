/*
 * Contract for starting a live chat from a given configuration.
 */
using LandeRel.InAppChat;

namespace LandeRel.Common.Infrastructure {
    public interface ILiveChatService {
        void StartChat(LiveChatConfiguration liveChatConfiguration);
    }
}
