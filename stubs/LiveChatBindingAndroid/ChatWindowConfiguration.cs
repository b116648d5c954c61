// Stand-in for LiveChatBindingAndroid.ChatWindowConfiguration of the live-chat Android binding library (not served here),
// written from its one caller, LiveChatActivity in LandeRel.Droid.
using System.Collections.Generic;

namespace LiveChatBindingAndroid
{
    /// <summary>
    /// Licence, group and visitor of a chat window.
    /// </summary>
    public class ChatWindowConfiguration
    {
        public ChatWindowConfiguration(string licenceNumber, string groupId, string visitorName, string visitorEmail,
            IDictionary<string, string> customParams)
        {
            LicenceNumber = licenceNumber;
            GroupId = groupId;
            VisitorName = visitorName;
            VisitorEmail = visitorEmail;
        }

        internal string LicenceNumber { get; }

        internal string GroupId { get; }

        internal string VisitorName { get; }

        internal string VisitorEmail { get; }
    }
}
