/*
 * Catalog API list of spare part overviews attached to a product.
 */
using System.Collections.Generic;

namespace LandeRel.Common.Models.CatalogApi
{
    public class SparePartsList
    {
        public IList<SparePartOverview> List { get; set; }
    }
}
