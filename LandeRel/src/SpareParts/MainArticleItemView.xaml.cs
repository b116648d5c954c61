/*
 * Shows one main article item by binding a compiled XAML view to a view model that keeps only the
 * string key of the given article, stored through the base class's SetValue.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.CatalogApi;

namespace LandeRel.SpareParts
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class MainArticleItemView : ContentView
    {
        public MainArticleItemView (MainArticleItemViewModel viewModel)
        {
            InitializeComponent ();
            // The view takes its data only from the view model passed in.
            BindingContext = viewModel;
        }
    }

    public class MainArticleItemViewModel : BaseViewModel
    {
        public MainArticleItemViewModel (IApp app, IPageInteractionContext context, ArticleKey articleKey)
            : base (app, context)
        {
            // Only the string key is copied, so the view model holds no reference to the
            // ArticleKey.
            Key = articleKey.Key;
        }

        #region BL State

        string mKey;
        public string Key
        {
            get => mKey;
            set => SetValue (ref mKey, value);
        }

        #endregion
    }
}
