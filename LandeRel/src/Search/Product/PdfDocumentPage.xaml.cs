/*
 * Hosts a page that shows a PDF through web navigation, backed by a view model built from the URL,
 * share link and an optional document and product name. Navigation start and end events drive the
 * view model's loading and error flags.
 */
using LandeRel.Common;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using static System.FormattableString;

namespace LandeRel.Search.Product
{
    [XamlCompilation ( XamlCompilationOptions.Compile )]
    public partial class PdfDocumentPage : BaseContentPage
    {
        readonly PdfDocumentPageViewModel mViewModel;

        /// <summary>
        /// Used when no Document or product name is known; both reach the view model as null.
        /// </summary>
        public PdfDocumentPage ( string url, string shareLink )
            : this ( url, shareLink, null, null )
        {
        }

        public PdfDocumentPage ( string url, string shareLink, Document document, string productName )
        {
            InitializeComponent();

            mViewModel =
                new PdfDocumentPageViewModel ( Get<IApp>(), Get<IPageInteractionContext>(), url, shareLink, document, productName );

            this.BindingContext = mViewModel;

            // Menu items are read from the view model, so this call must come after the view model
            // is created.
            this.ToolbarItems.AddMenuItems ( mViewModel );
        }

        void OnPdfLoading ( object sender, WebNavigatingEventArgs e )
        {
            // Sets loading indicator on.
            mViewModel.IsPdfLoading = true;
        }

        void OnPdfLoaded ( object sender, WebNavigatedEventArgs e )
        {
            // Sets loading indicator off.
            mViewModel.IsPdfLoading = false;

            // Shows error view.
            mViewModel.HasError = e?.Result == WebNavigationResult.Failure;
        }
    }
}
