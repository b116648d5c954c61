/*
 * Represents one product document in a know-how list. A path is resolved from the supplied
 * function, or from the document's Url when no function is given, and that path drives both
 * availability and selection. An existing local file marks the item available and opens in a
 * PdfDocumentPage; otherwise a reachable URL is opened instead. The sheet menu offers either save
 * or remove, depending on the bookmark service's state, plus a share entry that always uses the
 * document's remote Url.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Services;
using LandeRel.MyStuff;

namespace LandeRel.Search.Product
{
    public class DocumentKnowHowItemVieModel : KnowHowItemViewModel
    {
        private readonly IBookmarkItemService<Document, ProductRelatedMaterial<Document>> mBookmarkService;
        private readonly Document mDocument;
        /// <summary>
        /// When this function is set it replaces mDocument.Url as the path. It is called again on
        /// every IsAvailable read and every selection, so its result can change between calls.
        /// </summary>
        private readonly Func<string> mGetDocumentUrlFunc;
        private readonly ILocalStorage mLocalStorage;

        public DocumentKnowHowItemVieModel(IApp app, IPageInteractionContext context, string productName,
            IBookmarkItemService<Document, ProductRelatedMaterial<Document>> bookmarkService, Document document,
            Func<string> getDocumentUrlAction)
            : base(app, context, productName)
        {
            // Only used to check whether the resolved path exists as a local file.
            mLocalStorage = app.Services.GetService<ILocalStorage>();

            mBookmarkService = bookmarkService;
            mDocument = document;
            mGetDocumentUrlFunc = getDocumentUrlAction;
            IconName = "icon_pdf";

            // A null document leaves Description and Languages null; for example, Languages
            // ["en","de"] becomes "en, de".
            if (mDocument != null)
            {
                Description = mDocument.Description;
                Languages = string.Join(", ", mDocument.Languages);
            }
        }

        /// <summary>
        /// Gives subclasses the same bookmark service instance that the menu items are built with.
        /// </summary>
        protected IBookmarkItemService<Document, ProductRelatedMaterial<Document>> BookmarkService => mBookmarkService;

        /// <inheritdoc />
        public override bool IsAvailable
        {
            get
            {
                var localPath = mGetDocumentUrlFunc == null ? mDocument?.Url : mGetDocumentUrlFunc();
                // An existing local file makes the item available whatever the base value is.
                // Otherwise the base value is returned, so setting false cannot hide a downloaded
                // file.
                if (LocalStorage.IsFile(localPath) && mLocalStorage.FileExists(localPath, false)) return true;
                return base.IsAvailable;
            }
            set { base.IsAvailable = value; }
        }

        public Document Document => mDocument;
        public string Description { get; }
        public string Languages { get; }
        public override bool IsDocumentItem => true;

        /// <summary>
        /// Always the remote Url, even when a local copy is what gets opened.
        /// </summary>
        private string ShareLink => mDocument?.Url;
        public Action<ProductRelatedMaterial<Document>> OnDeleteAction { get; set; }

        protected override async Task<bool> ItemSelected()
        {
            try
            {
                var localPath = mGetDocumentUrlFunc == null ? mDocument?.Url : mGetDocumentUrlFunc();
                // The local file is checked before network reachability. If neither check
                // succeeds, nothing opens but true is still returned.
                if (LocalStorage.IsFile(localPath) && mLocalStorage.FileExists(localPath, false))
                    await NavigateToPageAsync(new PdfDocumentPage(localPath, mDocument?.Url, mDocument, ProductName),
                        true);
                else if (ConnectivityProvider.IsUrlReachable(localPath))
                    await NavigateToPageAsync(new PdfDocumentPage(localPath, mDocument?.Url, mDocument, ProductName),
                        true);
                return true;
            }
            catch (Exception)
            {
                // Passing ItemSelected itself lets the handler run the same selection again later.
                OnApiUnreachableAction?.Invoke(ItemSelected);
                return false;
            }
        }

        public override IList<BaseSheetMenuItem> GetMenuItems()
        {
            // A fresh wrapper is built on each call. The bookmark check and the save and remove
            // actions all use this product/document pair.
            var newItem = new ProductRelatedMaterial<Document>(ProductName, mDocument);

            BaseSheetMenuItem bookmarkItem;
            if (mBookmarkService.IsBookmarked(newItem))
                bookmarkItem = new RemoveBookmarkSheetMenuItem<Document, ProductRelatedMaterial<Document>>(
                    mBookmarkService, newItem, () => { OnDeleteAction?.Invoke(newItem); });
            else
                bookmarkItem = new SaveBookmarkSheetMenuItem<Document, ProductRelatedMaterial<Document>>(
                    mBookmarkService, newItem, () =>
                    {
                        // After a save, the download starts only while the static
                        // DocumentBookmarkService.DownloadItem flag is true.
                        if (!DocumentBookmarkService.DownloadItem) return;
                        mBookmarkService.Download(newItem);
                    });
            bookmarkItem.UppercaseOnAndroid = true;

            return new List<BaseSheetMenuItem>
            {
                bookmarkItem,
                new ShareMenuItem(App.Services.GetService<IShareService>(), ShareLink)
                {
                    UppercaseOnAndroid = true
                }
            };
        }
    }
}
