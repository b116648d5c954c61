/*
 * Code-behind for a StackLayout view whose layout comes from XAML compiled at build time; the
 * constructor only loads that markup.
 */
using LandeRel.Common.Converters;
using LandeRel.Common.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using XamarinEssentials = Xamarin.Essentials;

namespace LandeRel.SpareParts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticleItemView : StackLayout
    {
        public ArticleItemView()
        {
            // Builds the children declared in the XAML; without this call the view stays empty.
            this.InitializeComponent();
        }
    }
}
