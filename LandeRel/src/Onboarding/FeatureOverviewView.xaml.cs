/*
 * Loads a content view compiled from its XAML; the constructor's InitializeComponent call builds
 * the markup-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeatureOverviewView : ContentView
    {
        public FeatureOverviewView()
        {
            InitializeComponent();
        }
    }
}
