/*
 * Catalog API list of combinable items, each carrying key, name, optional article count and a
 * Gallery, the same fields as Accessory.
 */
using System.Collections.Generic;

namespace LandeRel.Common.Models.CatalogApi
{
    public sealed class CanBeCombinedWith
    {
        public IList<CanBeCombinedWithItem> List { get; set; }
    }

    public sealed class CanBeCombinedWithItem
    {
        public string Key { get; set; }

        public string Name { get; set; }

        public int? NumberArticles { get; set; }

        public Gallery Gallery { get; set; }
    }
}
