/*
 * One technical data entry as a name and value pair of strings.
 */
namespace LandeRel.Common.Models.CatalogApi
{
    public class TechnicalDataItem
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
