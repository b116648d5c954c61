/*
 * Filters category content to products, spare parts or all.
 */
namespace LandeRel.Common.Models.CatalogApi
{
    public enum CategoryContentFilter
    {
        Products,
        Spareparts,
        All
    }
}
