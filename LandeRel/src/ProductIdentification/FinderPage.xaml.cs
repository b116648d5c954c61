/*
 * Code-behind that builds a compiled XAML page on top of BaseProductFinderPage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.ProductIdentification
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinderPage : BaseProductFinderPage
    {
        public FinderPage()
        {
            // Builds the XAML-declared elements, which stay unset until this call runs.
            InitializeComponent();
        }
    }
}
