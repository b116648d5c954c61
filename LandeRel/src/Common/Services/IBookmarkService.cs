/*
 * Groups four bookmark stores, one each for products, spare parts, documents and videos, each
 * typed by the stored entity and its saved wrapper, and also answers whether anything is
 * bookmarked and moves saved data between market codes.
 */
using Microsoft.AppCenter.Crashes;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.MyStuff;
using PropertyChanged;

namespace LandeRel.Common.Services
{
    /// <summary>
    /// Service for local saving of downloaded catalog entities.
    /// </summary>
    public interface IBookmarkService
    {
        IBookmarkItemService<ProductDefinition, BookmarkItem<ProductDefinition>> ProductSaveItems { get; }
        IBookmarkItemService<SparePartDefinition, BookmarkItem<SparePartDefinition>> SparePartSaveItems { get; }
        IBookmarkItemService<Document, Models.ProductRelatedMaterial<Document>> DocumentSaveItems { get; }
        IBookmarkItemService<Video, Models.ProductRelatedMaterial<Video>> VideoSaveItems { get; }

        bool AnyBookmarkedItems();

        void MoveTo(string oldMarketCode, string newMarketCode);
    }
}
