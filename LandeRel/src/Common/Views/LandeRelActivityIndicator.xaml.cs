/*
 * Code-behind for a custom activity indicator that loads its XAML layout when constructed.
 */
using Xamarin.Forms.Xaml;

namespace LandeRel.Common.Views
{
    public partial class LandeRelActivityIndicator : Xamarin.Forms.ActivityIndicator
	{
		public LandeRelActivityIndicator ()
		{
			InitializeComponent ();
		}
	}
}
