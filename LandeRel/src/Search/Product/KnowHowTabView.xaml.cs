/*
 * Builds the know-how tab's item list from its view model: one item view per document, then one
 * per video, all stacked in the same container. The list is rebuilt each time a new view model
 * becomes the binding context.
 */
using LandeRel.Common;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Search.Product
{
    public partial class KnowHowTabView : ContentView
    {
        KnowHowTabViewModel mViewModel;

        public KnowHowTabView ()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged ()
        {
            base.OnBindingContextChanged();

            // Only a different KnowHowTabViewModel instance triggers a rebuild; setting the same
            // instance again, null, or another type leaves the current children in place.
            if ( this.BindingContext is KnowHowTabViewModel context && mViewModel != context )
            {
                mViewModel = context;

                UpdateControl();
            }
        }

        void UpdateControl ()
        {
            // Clearing first keeps a new view model's items from piling onto those of the previous
            // one.
            this.mDocumentsList.Children?.Clear();

            foreach ( var item in mViewModel.DocumentList )
            {
                var view =
                   new KnowHowItemView
                   {
                       BindingContext = item
                   };

                this.mDocumentsList.Children?.Add( view );
            }

            foreach ( var item in mViewModel.VideoList )
            {
                var view =
                   new KnowHowItemView
                   {
                       BindingContext = item
                   };

                this.mDocumentsList.Children?.Add( view );
            }
        }
    }
}
