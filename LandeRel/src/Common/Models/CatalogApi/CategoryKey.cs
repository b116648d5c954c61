/*
 * Catalog API pair of a category's key and display name.
 */
namespace LandeRel.Common.Models.CatalogApi
{
    public class CategoryKey
    {
        public string Key { get; set; }

        public string Name { get; set; }
    }
}
