/*
 * Result exposing the MainProductFinderDataItem root unwrapped from a ProductFinderDataItems
 * response.
 */
using LandeRel.Common.Models.SparePartsApi;

namespace LandeRel.Common.Models
{
    public class ProductFinderDataItemsResult : BaseResult<ProductFinderDataItemsResult>
    {
        public ProductFinderDataItemsResult(ProductFinderDataItems productFinderDataItems)
        {
            Data = productFinderDataItems.Data;
        }

        /// <summary>
        /// Called by BaseResult's error factories; Data stays null.
        /// </summary>
        public ProductFinderDataItemsResult()
        {
        }

        public MainProductFinderDataItem Data { get; }
    }
}
