/*
 * Grid-based view whose content comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorView : Grid
	{
		public ErrorView ()
		{
			// Builds the XAML-declared children into this grid.
			InitializeComponent ();
		}
	}
}
