/*
 * Builds the support contact list shown for the current market and caches it until the market
 * changes. The list starts with built-in entries in a fixed order: phone, e-mail, live chat, then
 * support link. Each is included only when the market has that field. The market's own items
 * follow, with their OrderId shifted so they sort after the built-in entries. The constructor
 * subscribes to MarketChangedMessage to clear the cache, so the next GetSupportItems call rebuilds
 * the list for the new market.
 */
using System.Collections.Generic;
using System.Linq;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Resources;
using Xamarin.Forms;
using Market = LandeRel.Common.Models.Market;

namespace LandeRel.Common.Services
{
    public class SupportService : ISupportService
    {
        /// <summary>
        /// Null means "not built yet or out of date". Both the constructor's message handler and
        /// GetSupportItems rely on this.
        /// </summary>
        private List<SupportItem> mSupportItems;

        public SupportService()
        {
            MessagingCenter.Subscribe<MarketChangedMessage>(this, nameof(MarketChangedMessage), (message) =>
            {
                mSupportItems = null;
            });
        }

        public IList<SupportItem> GetSupportItems()
        {
            if (mSupportItems == null)
            {
                mSupportItems = GetSupportItems(MarketManager.CurrentMarket);
            }
            return mSupportItems;
        }

        private static List<SupportItem> GetSupportItems(Market market)
        {
            // Fills in a missing Title or Message from the string resources, but only when the
            // item supplies a resource key and has no text of its own.
            void UpdateSupportItem(SupportItem supportItem)
            {
                if (string.IsNullOrEmpty(supportItem.Title) && !string.IsNullOrEmpty(supportItem.TitleKey))
                {
                    supportItem.Title = Strings.GetString(supportItem.TitleKey);
                }
                if (string.IsNullOrEmpty(supportItem.Message) && !string.IsNullOrEmpty(supportItem.MessageKey))
                {
                    supportItem.Message = Strings.GetString(supportItem.MessageKey);
                }
            }
            // Counts the entries added so far, and gives each built-in entry its OrderId, starting
            // from 0.
            int i = 0;
            var result = new List<SupportItem>();
            if (!string.IsNullOrEmpty(market.Phone))
            {
                result.Add(
                    new SupportItem
                    {
                        OrderId = i,
                        Title = market.Phone,
                        Icon = "icon_service_phone",
                        Type = "Phone",
                        Data = market.Phone
                    });
                i++;
            }
            if (!string.IsNullOrEmpty(market.EMail))
            {
                result.Add(
                    new SupportItem
                    {
                        OrderId = i,
                        Title = market.EMail,
                        Message = Strings.SupportEMailMessage,
                        Icon = "icon_service_mail",
                        Type = "EMail",
                        Data = market.EMail
                    });
                i++;
            }
            if (!string.IsNullOrEmpty(market.LiveChatLicenseId))
            {
                result.Add(new SupportItem
                {
                    OrderId = i,
                    Title = Strings.SupportLiveChatTitle,
                    Message = Strings.SupportLiveChatMessage,
                    Icon = "icon_livechat",
                    Type = "LiveChat",
                    Data = string.Empty
                });
                i++;
            }
            if (!string.IsNullOrEmpty(market.SupportLink))
            {
                result.Add(new SupportItem
                {
                    OrderId = i,
                    Title = Strings.GetString("SupportLink_Text"),
                    Icon = "icon_file",
                    Type = "Link",
                    Data = market.SupportLink
                });
                i++;
            }
            
            if (market.Items?.Any() == true)
            {
                foreach (var supportItem in market.Items)
                {
                    // Changes the market's own item objects in place. The offset is i, the number
                    // of entries added so far, which also grows by one per market item. For
                    // example, with phone and e-mail present, i is 2. Market items with OrderId 0
                    // and 1 become 2 and then 1 + 3 = 4.
                    supportItem.OrderId += i;
                    UpdateSupportItem(supportItem);
                    result.Add(supportItem);
                    i++;
                }
            }

            return result;
        }
    }
}
