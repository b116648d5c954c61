/*
 * Shows a selection page that binds to a country-selection view model when built with a flag, or
 * to a language-selection view model for a given country's code and markets. Both view models
 * receive the app and page interaction context from Get. The cancel button is shown only when
 * there is no back button. On Android, a back button is always assumed. Each time the page appears
 * on Android, its toolbar items are removed and re-added.
 */
using System.Linq;
using LandeRel.Common.Extensions;
using System.Threading.Tasks;
using LandeRel.Common.Models;
using LandeRel.Common.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.MarketSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MarketSelectionPage : BaseContentPage
    {
        public MarketSelectionPage(bool hideButtons)
        {
            InitializeComponent();
            bool showCancelButtonVisible;
            bool hasBackButton;
            // When hideButtons is true, both buttons are hidden on every platform.
            if (hideButtons)
            {
                showCancelButtonVisible = false;
                hasBackButton = false;
            }
            else
            {
                // Passing false means only the platform decides: Android gets a back button and no
                // cancel button, other platforms get the cancel button.
                hasBackButton = GetHasBackButton(false);
                showCancelButtonVisible = !hasBackButton;
            }

            BindingContext = new CountrySelectionViewModel(
                Get<LandeRel.Common.Infrastructure.IApp>(),
                Get<LandeRel.Common.Infrastructure.IPageInteractionContext>(), showCancelButtonVisible, hasBackButton);
        }

        public MarketSelectionPage(Country country, bool showBackButton = false)
        {
            InitializeComponent();

            // For example, on iOS with showBackButton false the cancel button is shown, and
            // passing true hides it.
            var showCancelButtonVisible = !GetHasBackButton(showBackButton);

            BindingContext = new LanguageSelectionViewModel(
                Get<LandeRel.Common.Infrastructure.IApp>(),
                Get<LandeRel.Common.Infrastructure.IPageInteractionContext>(), country.CountryCode, country.Markets, 
                showCancelButtonVisible);
        }

        private static bool GetHasBackButton(bool showBackButton)
        {
            return DeviceInfo.Platform == DevicePlatform.Android | showBackButton;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            FixToolBarItemsNotAppearingOnAndroid();
        }

        private void FixToolBarItemsNotAppearingOnAndroid()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                Task.Run(async () =>
                {
                    await Task.Delay(100);
                    var items = ToolbarItems.ToList();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ToolbarItems.Clear();
                        foreach (var toolbarItem in items)
                            ToolbarItems.Add(toolbarItem);
                    });
                });
            }
        }
    }
}
