/*
 * Recursive catalog category node: descriptive text, flags for products and spare parts, images,
 * overview links and Subcategories of the same type forming a tree.
 */
using System.Collections.Generic;

namespace LandeRel.Common.Models.CatalogApi
{
    public class CategoryDefinition
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Slogan { get; set; }

        public string Description { get; set; }

        public bool HasProducts { get; set; }

        public bool HasSpareParts { get; set; }

        public List<Image> Images { get; set; }

        public List<CategoryDefinition> Subcategories { get; set; }

        public List<Overview> Overviews { get; set; }
    }
}
