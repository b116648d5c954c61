/*
 * Groups bookmark storage for products, spare parts, documents and videos under one service, with
 * one item service per kind. All four are built over the same local storage and connectivity
 * provider. Bookmarks live in a folder per market, and MoveTo relocates that folder when the
 * market code changes.
 */
using System.IO;
using System.Linq;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.MyStuff;
using LandeRel.Resources;
using Xamarin.Essentials;

namespace LandeRel.Common.Services
{
    public class BookmarkService : IBookmarkService
    {
        private readonly ILocalStorage mLocalStorage;

        /// <summary>
        /// Evaluated on every read, so it follows the currently saved market code rather than the
        /// one present at construction.
        /// </summary>
        internal static string RelativeStoragePath
        {
            get { return Path.Combine("bookmark", MarketManager.SavedMarketCode); }
        }

        public BookmarkService(ILocalStorage localStorage, IConnectivityProvider connectivityProvider)
        {
            mLocalStorage = localStorage;

            // Each item service receives the same storage and connectivity provider, so all
            // bookmark kinds share one backing store.
            ProductSaveItems = new ProductBookmarkService(localStorage, connectivityProvider);
            SparePartSaveItems = new SparePartsBookmarkService(localStorage, connectivityProvider);
            DocumentSaveItems = new DocumentBookmarkService(localStorage, connectivityProvider);
            VideoSaveItems = new VideoBookmarkService(localStorage, connectivityProvider);
        }

        #region IBookmarkService implementation
        public IBookmarkItemService<ProductDefinition, BookmarkItem<ProductDefinition>> ProductSaveItems { get; }
        public IBookmarkItemService<SparePartDefinition, BookmarkItem<SparePartDefinition>> SparePartSaveItems { get; }
        public IBookmarkItemService<Document, ProductRelatedMaterial<Document>> DocumentSaveItems { get; }
        public IBookmarkItemService<Video, ProductRelatedMaterial<Video>> VideoSaveItems { get; }

        /// <summary>
        /// The checks short-circuit, so later kinds are not loaded once an earlier kind has any
        /// bookmark.
        /// </summary>
        public bool AnyBookmarkedItems()
        {
            return ProductSaveItems.GetBookmarkedItems().Any()
                   || SparePartSaveItems.GetBookmarkedItems().Any()
                   || DocumentSaveItems.GetBookmarkedItems().Any()
                   || VideoSaveItems.GetBookmarkedItems().Any();
        }

        /// <summary>
        /// Builds the same "bookmark/&lt;code&gt;" shape as RelativeStoragePath; for example, codes
        /// A and B move bookmark/A to bookmark/B, carrying every bookmark kind at once.
        /// </summary>
        public void MoveTo(string oldMarketCode, string newMarketCode)
        {
            var bookmarkPathOld = Path.Combine("bookmark", oldMarketCode);
            var bookmarkPathNew = Path.Combine("bookmark", newMarketCode);

            mLocalStorage.MoveFolder(bookmarkPathOld, bookmarkPathNew);
        }
        #endregion
    }
}
