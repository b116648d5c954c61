/*
 * Resolves a scanned code. Numeric codes are looked up as an EAN in the product catalog, codes
 * starting with http or www are handed back as a web link, and anything else is reported as not
 * found.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Resources;

namespace LandeRel.Common.Services
{
	public class EanSearchService: IEanSearchService
	{
		private readonly IApiServices mApiServices;

		public EanSearchService(IApiServices apiServices)
        {
			mApiServices = apiServices;
        }

        public async Task<EanSearchResult> SearchEan(string scannedCode)
        {
            try
            {
                if (!decimal.TryParse(scannedCode, out _))
                {
                    if (scannedCode.ToLower().StartsWith("http") ||
                        scannedCode.ToLower().StartsWith("www"))
                    {
                        return new EanSearchResult { WebUrl = scannedCode };
                    }
                    
                    return EanSearchResult.NoEanSearchResult();
                }
                
                var queryParams = new ProductSearchParams()
                {
                    EanCode = scannedCode
                };
                var productResult = await mApiServices.GetCatalogApiClient().SearchProduct(
                    MarketManager.CurrentMarketCode, queryParams);

                if (productResult == null)
                {
                    return EanSearchResult.NoEanSearchResult();
                }

                // Only the first hit is used; an empty result list counts as not found.
                var firstProduct = productResult.Results.FirstOrDefault();
                if (firstProduct == null)
                {
                    return EanSearchResult.NoEanSearchResult();
                }

                // A search hit without CanBeCombinedWith is incomplete; the product page needs the full product.
                var product = firstProduct.CanBeCombinedWith == null ? await mApiServices.GetCatalogApiClient().GetProduct(MarketManager.CurrentMarketCode, firstProduct.Key) : firstProduct;
                // ProductNumber is taken from the search hit even when Product was fetched again
                // by key.
                return new EanSearchResult { Product = product, ProductNumber = firstProduct.ProductId};
            }
            catch (Exception)
            {
                // A failed lookup is an error, not "not found": the caller shows it with a retry.
                return BaseResult<EanSearchResult>.GenericError();
            }
        }
    }
}
