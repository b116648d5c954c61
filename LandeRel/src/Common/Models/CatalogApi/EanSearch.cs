/*
 * One EAN lookup row: line number, EAN code, product and article numbers, and a friendly name.
 */
namespace LandeRel.Common.Models.CatalogApi
{
    public class EanSearch
    {
        public int LineNumber { get; set; }

        public string EanCode { get; set; }

        public string ProductNumber { get; set; }

        public string ArticleNumber { get; set; }

        public string FriendlyName { get; set; }
    }
}
