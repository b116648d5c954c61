/*
 * Turns bottom-navigation requests into Xamarin.Forms MessagingCenter broadcasts, so callers never
 * touch the navigation views and this service holds no state. Each method creates a message
 * object, passes it as the sender and uses a fixed string as the message name. A subscriber
 * receives it only if it subscribes with that same sender type and name.
 */
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Views;
using LandeRel.Resources;
using Xamarin.Forms;

namespace LandeRel.Common.Services
{
	public class BottomNavigationService: IBottomNavigationService
    {
		public void BrowseCatalog()
		{
            MessagingCenter.Send(new BrowseCatalogMessage(), 
                "BrowseCatalogMessage");
		}
		
		public void OpenSearch(BottomNavigationTab openFromBottomNavigationTab,
			string searchText = null)
		{
            // searchText defaults to null and is carried in the message unchanged, as is the tab
            // the search was opened from.
            MessagingCenter.Send(new OpenSearchMessage(openFromBottomNavigationTab, searchText), 
                "OpenSearchMessage");
		}

		public void CancelSearch(BottomNavigationTab cancelFromBottomNavigationTabTab)
		{
            MessagingCenter.Send(new CancelSearchMessage(cancelFromBottomNavigationTabTab), 
                "CancelSearchMessage");
		}

        public void OpenTab(BottomNavigationTab bottomNavigationTab)
        {
            MessagingCenter.Send(new BottomNavigationTabMessage(bottomNavigationTab), 
                "BottomNavigationTabMessage");
        }
    }
}
