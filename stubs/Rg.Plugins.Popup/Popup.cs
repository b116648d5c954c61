// Stand-in for Rg.Plugins.Popup.Popup (Rg.Plugins.Popup): the platform's back-key hook (the Android head's OnBackPressed, the host's Back).
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    /// <summary>
    /// Routes the system back key to the top popup.
    /// </summary>
    public static class Popup
    {
        /// <summary>
        /// Sends Back to the top popup, which is removed unless its OnBackButtonPressed returns true; with no popup,
        /// runs <paramref name="backPressedHandler"/>. Returns whether a popup took the key.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var navigation = PopupNavigation.Instance;
            var lastPage = navigation.PopupStack.LastOrDefault();
            if (lastPage == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            if (lastPage.DisappearingTransactionTask == null && !lastPage.SendBackButtonPressed())
                Device.BeginInvokeOnMainThread(async () => await navigation.PopAsync());
            return true;
        }
    }
}
