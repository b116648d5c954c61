/*
 * Code-behind for a tab view that gives its view model a page interaction context and turns taps
 * on product, spare-part and know-how list items into navigation. The three tap handlers share the
 * mNavigating flag, so a tap that arrives while another handler is still running is ignored.
 */
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Views;
using LandeRel.Search.Product;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.MyStuff
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyStuffTab : BaseTabContentView
    {
        /// <summary>
        /// Set for the whole run of a tap handler and shared by all three handlers.
        /// </summary>
        bool mNavigating;

        public MyStuffTab()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A binding context that is not a BaseViewModel, including null, gets no context.
            if (!(BindingContext is BaseViewModel baseModel)) return;
            baseModel.Context = this.Get<IPageInteractionContext>();
        }

        private async void OnProductItemTapped(object sender, ItemTappedEventArgs itemTappedEventArgs)
        {
            if (mNavigating)
                return;

            mNavigating = true;

            if (itemTappedEventArgs.Item is ProductItemViewModel productItemViewModel)
            {
                await productItemViewModel.NavigateToItemPageAsync();
            }

            // Cleared only after the awaited navigation finishes, so taps made during navigation
            // are dropped.
            mNavigating = false;
        }

        private async void OnSparePartItemTapped(object sender, ItemTappedEventArgs itemTappedEventArgs)
        {
            if (mNavigating)
                return;

            mNavigating = true;

            if (itemTappedEventArgs.Item is SparePartsItemViewModel sparePartItemViewModel)
            {
                await sparePartItemViewModel.NavigateToItemPageAsync();
            }

            mNavigating = false;
        }

        private void OnKnowHowItemTapped(object sender, ItemTappedEventArgs itemTappedEventArgs)
        {
            if (mNavigating)
                return;

            mNavigating = true;

            if (itemTappedEventArgs.Item is KnowHowItemViewModel knowHowItemViewModel)
            {
                knowHowItemViewModel.ItemSelectedCommand.Execute(null);
            }

            // Execute is not awaited, so the flag is cleared as soon as the call returns.
            mNavigating = false;
        }
    }
}
