/*
 * Catalog API shapes for a list of accessories, each with key, name, optional article count and a
 * Gallery of images.
 */
using System.Collections.Generic;

namespace LandeRel.Common.Models.CatalogApi
{
    public class Accessories
    {
        public IList<Accessory> List { get; set; }
    }

    public class Accessory
    {
        public string Key { get; set; }

        public string Name { get; set; }

        public int? NumberArticles { get; set; }

        public Gallery Gallery { get; set; }
    }
}
