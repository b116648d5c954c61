/*
 * Builds a Grid-based item view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Catalog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CatalogDocumentItemView : Grid
    {
        public CatalogDocumentItemView()
        {
            // Creates the XAML-defined children; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
