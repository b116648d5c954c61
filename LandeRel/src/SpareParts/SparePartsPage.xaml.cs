/*
 * Shows a spare part definition on a font-size-adjustable page. The detailed constructor resolves
 * app services, wraps the part and an optional bookmark in a SparePartsPageViewModel, and sets it
 * as the binding context. That change then fills the toolbar from the view model and updates the
 * text-size control.
 */
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Views;
using LandeRel.MyStuff;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FontSizeAdjustablePage = LandeRel.Common.Views.FontSizeAdjustablePage;

namespace LandeRel.SpareParts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SparePartsPage : FontSizeAdjustablePage
    {
        protected override View BubbleView => mSpeechBubbleView;

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so mTextSizeItem and the toolbar
        /// exist before setting BindingContext triggers OnBindingContextChanged.
        /// </summary>
        public SparePartsPage(SparePartDefinition sparePartDefinition, BookmarkItem<SparePartDefinition> bookmarkItem = null) : this()
        {
            var app = Get<IApp>();
            var pageInteractionContext = Get<IPageInteractionContext>();

            BindingContext = new SparePartsPageViewModel(app, pageInteractionContext, sparePartDefinition, bookmarkItem, null, true);
        }

        public SparePartsPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null binding context or one of another type leaves the toolbar and the text-size
            // control unchanged.
            if (!(BindingContext is SparePartsPageViewModel sparePartsPageViewModel))
            {
                return;
            }

            ToolbarItems.AddMenuItems(sparePartsPageViewModel);

            UpdateFontSizeControl(mTextSizeItem);
        }
    }
}
