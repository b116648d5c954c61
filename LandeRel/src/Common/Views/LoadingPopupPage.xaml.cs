/*
 * A compiled-XAML popup page shown for a loading state.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPopupPage : PopupPage
    {
        public LoadingPopupPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the back button cannot close the
        /// popup.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
