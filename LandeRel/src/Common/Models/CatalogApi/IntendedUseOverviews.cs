/*
 * Catalog API list of intended-use overviews, each a name with a URL, shaped like Overview.
 */
using System.Collections.Generic;

namespace LandeRel.Common.Models.CatalogApi
{
    public sealed class IntendedUseOverviews
    {
        public IList<IntendedUseOverview> List { get; set; }
    }

    public sealed class IntendedUseOverview
    {
        public string Name { get; set; }

        public string Url { get; set; }
    }
}
