/*
 * Looks up one product definition through the catalog API client. Nothing is caught here, so
 * request failures reach the caller as exceptions.
 */
using System.Threading.Tasks;

using LandeRel.Common.Models.CatalogApi;

namespace LandeRel.Common.Services
{
    public class ProductSearchService : IProductSearchService
    {
        private readonly IApiServices mApiServices;

        public ProductSearchService(IApiServices apiServices)
        {
            mApiServices = apiServices;
        }

        public async Task<ProductDefinition> GetProduct(string marketCode, string productKey)
        {
            return await mApiServices.GetCatalogApiClient().GetProduct(marketCode, productKey);
        }
    }
}
