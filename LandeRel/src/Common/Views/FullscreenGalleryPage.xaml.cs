/*
 * Loads the page's compiled XAML layout, then binds it to a new view model that receives the given
 * items, the start index and two services resolved through Get.
 */
using System.Collections;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LandeRel.Common.Infrastructure;

namespace LandeRel.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FullscreenGalleryPage : BaseContentPage
    {
        public FullscreenGalleryPage(ICollection itemsSource, int selectedIndex)
        {
            InitializeComponent();
            // Neither the items nor the index are checked here before being passed on.
            BindingContext = new FullscreenGalleryPageViewModel(
                Get<IApp>(),
                Get<IPageInteractionContext>(),
                itemsSource, selectedIndex
            );
        }
    }
}
