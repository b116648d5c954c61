/*
 * Popup page that runs a callback, supplied at construction, each time its IsVisible property
 * changes to true.
 */
using System;

using Rg.Plugins.Popup.Animations;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace LandeRel.Tutorial
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        private readonly Action mBeforeShowAction;

        public InfoPage(Action beforeShowAction)
        {
            mBeforeShowAction = beforeShowAction;
            InitializeComponent();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            // IsVisible already holds the new value here, so hiding the page skips the callback; a
            // null callback is ignored.
            if (IsVisible && IsVisibleProperty.PropertyName.Equals(propertyName))
            {
                mBeforeShowAction?.Invoke();
            }
            // Runs after the callback, so it finishes before PropertyChanged listeners hear of the
            // change.
            base.OnPropertyChanged(propertyName);
        }
    }
}
