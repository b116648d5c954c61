/*
 * Code-behind for the page shown when a search finds nothing; its XAML is compiled ahead of time.
 */
using LandeRel.Common.Infrastructure;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NothingFoundPage : NavigationContentPage
	{
		public NothingFoundPage ()
		{
			InitializeComponent ();
		}
	}
}
