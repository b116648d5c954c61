/*
 * Code-behind for a XAML page on NavigationContentPage, with markup compiled at build time.
 */
using LandeRel.Common.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Catalog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CatalogDocumentsPage : NavigationContentPage
    {
        public CatalogDocumentsPage()
        {
            // Builds the XAML-declared content, which must exist before named elements are used.
            InitializeComponent();
        }
    }
}
