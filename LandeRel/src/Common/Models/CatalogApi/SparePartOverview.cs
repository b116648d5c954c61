/*
 * Summary of a spare part: ids, name, manufacture range, one image and its article list.
 */
namespace LandeRel.Common.Models.CatalogApi
{
    public class SparePartOverview
    {
        public string ProductId { get; set; }

        public string Key { get; set; }

        public string Name { get; set; }

        public int? ManufactureFrom { get; set; }

        public int? ManufactureTo { get; set; }

        public Image Image { get; set; }

        public SparePartArticles SparePartArticles { get; set; }

        /// <summary>
        /// Builds "From - To"; a null side prints as blank, e.g. a missing ManufactureFrom with
        /// 2015 gives " - 2015".
        /// </summary>
        internal string GetManufactureText()
        {
            return $"{ManufactureFrom} - {ManufactureTo}";
        }
    }
}
