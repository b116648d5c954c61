/*
 * Code-behind for a Grid whose layout comes from compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Search.Product
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KeyValueItemView : Grid
    {
        public KeyValueItemView()
        {
            // Builds the children declared in XAML; without it the grid stays empty.
            InitializeComponent();
        }
    }
}
