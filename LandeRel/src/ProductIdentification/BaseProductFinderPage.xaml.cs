/*
 * Page that, whenever a BaseViewModel becomes its binding context, gives that view model the
 * IPageInteractionContext returned by Get.
 */
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Views;
using Xamarin.Forms.Xaml;

namespace LandeRel.ProductIdentification
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BaseProductFinderPage : NavigationContentPage
	{
		public BaseProductFinderPage()
		{
			InitializeComponent();
		} 
		
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			// A null binding context, or one of any other type, gets no context.
			if (!(BindingContext is BaseViewModel viewModel))
				return;
			viewModel.Context = Get<IPageInteractionContext>();
		}
	}
}
