// Stand-in for LiveChatBindingAndroid.ChatWindowConfiguration of the LiveChat chat-window Android binding (not served).
using System;
using System.Collections.Generic;
using System.Linq;

namespace LiveChatBindingAndroid
{
    /// <summary>
    /// Licence, group and visitor of a chat window, and the chat page address built from them.
    /// </summary>
    public class ChatWindowConfiguration
    {
        private readonly string mLicenceNumber;
        private readonly string mGroupId;
        private readonly string mVisitorName;
        private readonly string mVisitorEmail;
        private readonly IDictionary<string, string> mCustomParams;

        public ChatWindowConfiguration(string licenceNumber, string groupId, string visitorName, string visitorEmail,
            IDictionary<string, string> customParams)
        {
            mLicenceNumber = licenceNumber;
            mGroupId = groupId;
            mVisitorName = visitorName;
            mVisitorEmail = visitorEmail;
            mCustomParams = customParams;
        }

        /// <summary>
        /// Fills the chat URL template of the LiveChat URL list ({%license%}, {%group%}) and appends the visitor and the
        /// custom parameters.
        /// </summary>
        internal string GetChatUrl(string template)
        {
            var url = template.Replace("{%license%}", mLicenceNumber).Replace("{%group%}", mGroupId ?? string.Empty)
                      + "&native_platform=android";
            if (mVisitorName != null) url += "&name=" + Uri.EscapeDataString(mVisitorName);
            if (mVisitorEmail != null) url += "&email=" + Uri.EscapeDataString(mVisitorEmail);
            if (mCustomParams != null && mCustomParams.Count > 0)
            {
                url += "&params=" + Uri.EscapeDataString(string.Join("&",
                    mCustomParams.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty))));
            }

            return url.StartsWith("http", StringComparison.Ordinal) ? url : "https://" + url;
        }
    }
}
