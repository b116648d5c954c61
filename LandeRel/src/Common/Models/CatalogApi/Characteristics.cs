/*
 * Catalog API shape: a list of characteristics, each a name and value pair of strings.
 */
using System.Collections.Generic;

namespace LandeRel.Common.Models.CatalogApi
{
    public class Characteristic
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    public class Characteristics
    {
        public IList<Characteristic> List { get; set; }
    }
}
