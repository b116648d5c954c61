/*
 * One stored recent search: a key, a result type string and product or spare part definitions.
 */
using LandeRel.Common.Models.CatalogApi;

namespace LandeRel.Common.Models
{
    public class RecentSearchItem
    {
        public string Key { get; set; }
        public string SearchResultType { get; set; }
        public ProductDefinition Product { get; set; }
        public SparePartDefinition SpareParts { get; set; }
    }
}
