/*
 * Code-behind for a XAML page based on NavigationContentPage, with XAML compiled at build time.
 */
using LandeRel.Common.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Catalog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CatalogPage : NavigationContentPage
    {
        public CatalogPage()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
