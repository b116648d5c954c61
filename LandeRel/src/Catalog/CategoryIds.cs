/*
 * String identifiers for catalog categories, with a list of the seven of them that count as level
 * one.
 */
using System.Collections.Generic;

namespace LandeRel.Catalog
{
    static class CategoryIds
    {
        internal const string Root = "ROC_374547";
        internal const string BathroomSystems = "MAC_298910";
        internal const string InstallationSystems = "MAC_100002";
        internal const string SupplySystems = "MAC_100003";
        internal const string DrainageSystems = "MAC_100004";
        internal const string Tools = "MAC_100005";
        internal const string WebCatalog = "WebCatalog";
        internal const string WeltaviaSeries = "BRC_378836";
        internal const string Series = "SRC_374549";
        /// <summary>
        /// Seven of the constants, in declaration order. Root and Series are left out.
        /// </summary>
        internal static readonly IList<string> LevelOneCategories = 
            new List<string> 
            { 
                BathroomSystems, 
                InstallationSystems,
                SupplySystems,
                DrainageSystems,
                Tools,
                WebCatalog,
                WeltaviaSeries
            };
    }
}
