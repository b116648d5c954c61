/*
 * Code-behind for a XAML page whose layout is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace LandeRel.ProductIdentification
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooserPage : BaseProductFinderPage
    {
        public ChooserPage()
        {
            // Named XAML elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
