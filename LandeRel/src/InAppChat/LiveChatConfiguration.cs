/*
 * Bundles chat settings: license and group ids from the current market, plus visitor details
 * settable only inside the assembly.
 */
using LandeRel.Resources;

namespace LandeRel.InAppChat
{
    public class LiveChatConfiguration
    {
        /// <summary>
        /// Computed on every read, so it follows whichever market is current at that moment.
        /// </summary>
        public string LicenseId
        {
            get => MarketManager.CurrentMarket.LiveChatLicenseId;
        }

        public string GroupId
        {
            get => MarketManager.CurrentMarket.LiveChatGroupId;
        }

        public string VisitorName { get; internal set; }

        public string VisitorEmail { get; internal set; }
    }
}
