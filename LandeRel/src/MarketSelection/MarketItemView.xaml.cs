/*
 * A XAML-defined content view whose constructor only loads its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.MarketSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MarketItemView : ContentView
    {
        public MarketItemView()
        {
            // Named XAML elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
