/*
 * A Xamarin.Forms Grid whose content comes from the XAML-generated InitializeComponent.
 */
#pragma warning disable CA1822
#pragma warning disable CS1591

namespace LandeRel.Home
{
    public partial class CategoryItemView : global::Xamarin.Forms.Grid
    {        
        public CategoryItemView()
        {
            // Must run first so the XAML-declared children exist.
            InitializeComponent();
        }
    }
}
