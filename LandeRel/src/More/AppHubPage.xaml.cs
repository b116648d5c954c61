/*
 * Code-behind for a XAML page whose markup is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace LandeRel.More
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppHubPage
    {
        public AppHubPage()
        {
            InitializeComponent();
        }
    }
}
