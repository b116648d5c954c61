/*
 * Catalog API shape for a list of application purposes, each carrying only a name.
 */
using System.Collections.Generic;

namespace LandeRel.Common.Models.CatalogApi
{
    public class ApplicationPurpose
    {
        public string Name { get; set; }
    }

    public class ApplicationPurposes
    {
        public IList<ApplicationPurpose> List { get; set; }
    }
}
