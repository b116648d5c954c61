/*
 * A Xamarin.Forms content view whose content is loaded from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.More
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderView : ContentView
    {
        public HeaderView()
        {
            // Builds the XAML-declared content, so it must run before using named elements.
            InitializeComponent();
        }
    }
}
