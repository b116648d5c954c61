/*
 * Carries the outcome of an EAN lookup: the product, its number and web link, plus a Cancelled
 * flag.
 */
using LandeRel.Common.Models.CatalogApi;

namespace LandeRel.Common.Models
{
    public class EanSearchResult : BaseResult<EanSearchResult>
    {
        public string WebUrl {get;set;}
        public string ProductNumber { get; set; }
        public ProductDefinition Product { get; set; }

        public bool Cancelled { get; set; }

        /// <summary>
        /// Empty outcome: no product or number, WebUrl null, Cancelled false.
        /// </summary>
        internal static EanSearchResult NoEanSearchResult()
        {
            return new EanSearchResult {Product = null, ProductNumber = null};
        }
    }
}
