/*
 * Compiled XAML tab view that hands a page interaction context, obtained from Get, to its binding
 * context whenever that context is a BaseViewModel.
 */
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Calculators
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalculatorsTab : BaseTabContentView
    {
        public CalculatorsTab()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Null or other binding context types are left untouched, so only BaseViewModel
            // instances receive the context.
            if (BindingContext is BaseViewModel viewmodel)
            {
                viewmodel.Context = Get<IPageInteractionContext>();
            }
        }
    }
}
