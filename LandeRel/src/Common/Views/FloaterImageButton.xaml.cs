/*
 * Code-behind for a Grid-based view whose layout and children come from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FloaterImageButton : Grid
    {
        public FloaterImageButton()
        {
            // Builds the XAML-defined children; named elements are usable only after this call.
            InitializeComponent();
        }
    }
}
