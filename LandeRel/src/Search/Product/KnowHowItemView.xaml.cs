/*
 * Code-behind for a Grid whose layout is declared in XAML compiled at build time.
 */
using LandeRel.Common.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Search.Product
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KnowHowItemView : Grid
    {
        public KnowHowItemView()
        {
            // Builds the child elements declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
