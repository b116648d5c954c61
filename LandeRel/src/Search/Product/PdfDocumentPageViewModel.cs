/*
 * Backs a page that shows a PDF from a URI and offers a bookmark entry for the document in its
 * sheet menu. The constructor keeps the product name and document and resolves the bookmark
 * service from the app's services. GetMenuItems later pairs the name and document into one
 * bookmark key and asks the document save items whether it is already saved, then offers a remove
 * or a save entry.
 */
using System;
using System.Collections.Generic;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Services;
using LandeRel.MyStuff;

namespace LandeRel.Search.Product
{
    internal sealed class PdfDocumentPageViewModel : BaseViewModel
    {
        readonly Document mDocument;
        readonly string mProductName;
        readonly IBookmarkService mBookmarkService;
        bool mIsPdfLoading;
        readonly string mShareLink;

        public PdfDocumentPageViewModel(
            IApp app,
            IPageInteractionContext context,
            string uri, string shareLink, Document document, string productName)
            : base(app, context)
        {
            Uri = uri;
            mShareLink = shareLink;
            mDocument = document;
            mProductName = productName;
            mBookmarkService = App.Services.GetService<IBookmarkService>();

            // The generic error popover's command pops this page off the navigation stack.
            ErrorPopover = ErrorPopover.GetGenericErrorPopover(
                new CanNavigateCommand(this, PopAsync));
        }

        public string Uri { get; set; }

        public bool IsPdfLoading
        {
            get => mIsPdfLoading;
            set => SetValue(ref mIsPdfLoading, value);
        }

        public override IList<BaseSheetMenuItem> GetMenuItems()
        {
            // Without both a product name and a document there is no bookmark key, so the sheet
            // gets an empty list.
            if (string.IsNullOrEmpty(mProductName) || mDocument == null)
            {
                return Array.Empty<BaseSheetMenuItem>();
            }

            var bookmarkData = new ProductRelatedMaterial<Document>(mProductName, mDocument);
            var bookmarkItem = mBookmarkService.DocumentSaveItems.IsBookmarked(bookmarkData)
                ? new RemoveBookmarkSheetMenuItem<Document, ProductRelatedMaterial<Document>>(
                    mBookmarkService.DocumentSaveItems,
                    bookmarkData)
                : (BaseSheetMenuItem) new SaveBookmarkSheetMenuItem<Document, ProductRelatedMaterial<Document>>(
                    mBookmarkService.DocumentSaveItems,
                    bookmarkData,
                    () =>
                    {
                        // After a save, the document is downloaded only while the static
                        // DocumentBookmarkService.DownloadItem flag is set.
                        if (DocumentBookmarkService.DownloadItem)
                        {
                            mBookmarkService.DocumentSaveItems.Download(bookmarkData);
                        }
                    });

            return new[] { bookmarkItem };
        }
    }
}
