/*
 * A Grid whose content is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Search
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NothingFoundView : Grid
    {
        public NothingFoundView()
        {
            // Builds the XAML-declared children; without this call the grid stays empty.
            InitializeComponent();
        }
    }
}
