/*
 * Catalog delivery scope: separate lists of named items that are included and not included.
 */
using System.Collections.Generic;

namespace LandeRel.Common.Models.CatalogApi
{
    public class ScopeOfDelivery
    {
        public string Name { get; set; }
    }

    public class ScopeOfDeliveryList
    {
        public IList<ScopeOfDelivery> Included { get; set; }

        public IList<ScopeOfDelivery> NotIncluded { get; set; }
    }
}
