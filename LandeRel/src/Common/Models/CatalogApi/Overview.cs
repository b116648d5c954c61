/*
 * Named link used in category definitions: a display name and a URL.
 */
namespace LandeRel.Common.Models.CatalogApi
{
    public class Overview
    {
        public string Name { get; set; }

        public string Url { get; set; }
    }
}
