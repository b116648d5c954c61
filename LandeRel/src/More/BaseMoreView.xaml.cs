/*
 * Code-behind for a XAML content view whose constructor loads its compiled markup.
 */
using LandeRel.Common.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.More
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseMoreView : ContentView
    {
        public BaseMoreView()
        {
			InitializeComponent();
		}
    }
}
