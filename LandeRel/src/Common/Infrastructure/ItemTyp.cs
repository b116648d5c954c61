using System.Diagnostics.CodeAnalysis;

namespace LandeRel.Common.Infrastructure
{
    /// <summary>
    /// Type of Item - used e.g. <see cref="SpinnerList{T}"/>
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public enum ItemTyp
    {
        /// <summary>
        /// Where a list item comes from: search, recent items, related spare parts or the catalog.
        /// </summary>
        SearchItem,
        RecentItem,
        RelatedSparePartItem,
        CatalogItem
    }
}
