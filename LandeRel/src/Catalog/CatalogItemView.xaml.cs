/*
 * A Xamarin.Forms Grid whose contents are defined in XAML that is compiled at build time.
 */
namespace LandeRel.Catalog {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class CatalogItemView : global::Xamarin.Forms.Grid {
        
        public CatalogItemView() {
            // Builds the XAML-defined children into this grid before any named element can be
            // used.
            this.InitializeComponent();
        }
    }
}
