/*
 * Result exposing the DataProductFinders body of a ProductFinders response; error results from the
 * parameterless constructor keep Data null.
 */
using LandeRel.Common.Models.SparePartsApi;

namespace LandeRel.Common.Models
{
    public class ProductFindersResult : BaseResult<ProductFindersResult>
    {
        public ProductFindersResult(ProductFinders productFinders)
        {
            Data = productFinders.Data;
        }

        public ProductFindersResult()
        {
        }

        public DataProductFinders Data { get; }
    }
}
