/*
 * Wraps another ICatalogApiClient and forwards each call to it with the same arguments. When
 * AppSettings.IsCatalogApiBroken is set, every method fails with an ApplicationException instead,
 * and the wrapped client is never reached. Because all six methods are async, that exception is
 * not thrown at the call site. It is stored in the returned Task and surfaces when the caller
 * awaits it.
 */
using System.Threading.Tasks;
using Refit;
using LandeRel.Common.Models.CatalogApi;

namespace LandeRel.Common.Services
{
	public class CatalogApiClientProxy: ICatalogApiClient
    {
	    /// <summary>
	    /// Shared text for every forced failure, so all six methods report the same message.
	    /// </summary>
	    private const string ErrorMessage = "ICatalogApiClient is configured to be broken in Debug mode";
	    
		/// <summary>
		/// The client that does the real work, set once in the constructor and never replaced.
		/// </summary>
		private readonly ICatalogApiClient mRealCatalogApiClient;

		public CatalogApiClientProxy(ICatalogApiClient catalogApiClient)
		{
            mRealCatalogApiClient = catalogApiClient;
		}

        public async Task<CategoryDefinition> GetCategory(string localization,
            CategorySearchParams queryParams)
		{
			// The flag is read on every call, so changing it at runtime affects the next request
			// without rebuilding the proxy.
			if (AppSettings.IsCatalogApiBroken)
			{
				throw new System.ApplicationException(ErrorMessage);
            }

            return await mRealCatalogApiClient.GetCategory(localization, queryParams);
        }

        public async Task<ProductDefinition> GetProduct(string localization, string productId)
        {
			if (AppSettings.IsCatalogApiBroken)
			{
				throw new System.ApplicationException(ErrorMessage);
            }

            return await mRealCatalogApiClient.GetProduct(localization, productId);
        }

        public async Task<ProductDefinition> GetProductByArticle(string localization, string
            articleNumber)
        {
            if (AppSettings.IsCatalogApiBroken)
            {
                throw new System.ApplicationException(ErrorMessage);
            }

            return await mRealCatalogApiClient.GetProductByArticle(localization, articleNumber);
        }

        public async Task<SparePartDefinition> GetSparePart(string localization, string sparePartId)
		{
			if (AppSettings.IsCatalogApiBroken)
			{
				throw new System.ApplicationException(ErrorMessage);
            }

            return await mRealCatalogApiClient.GetSparePart(localization, sparePartId);
        }

        public async Task<ProductSearch> SearchProduct(string localization, ProductSearchParams queryParams)
		{
			if (AppSettings.IsCatalogApiBroken)
			{
				throw new System.ApplicationException(ErrorMessage);
            }

            return await mRealCatalogApiClient.SearchProduct(localization, queryParams);
        }

        public async Task<SparePartSearch> SearchSparePart(string localization, ProductSearchParams queryParams)
        {
			if (AppSettings.IsCatalogApiBroken)
			{
				throw new System.ApplicationException(ErrorMessage);
            }

            return await mRealCatalogApiClient.SearchSparePart(localization, queryParams);
        }
    }
}
