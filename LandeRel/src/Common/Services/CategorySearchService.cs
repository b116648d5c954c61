/*
 * Builds catalog queries for a category and turns their outcome into result objects.
 * SearchCategory fetches the category tree itself, while the two list methods search products or
 * spare parts anywhere beneath it. Every request uses MarketManager.CurrentMarketCode as the
 * localization. Every exception from the catalog client, including the forced failures of the
 * debug proxy, is caught and mapped to the result type's GenericError, so callers check the result
 * rather than handle exceptions.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Resources;

namespace LandeRel.Common.Services
{
	public class CategorySearchService: ICategorySearchService
	{
		private readonly IApiServices mApiServices;

		public CategorySearchService(IApiServices apiServices)
        {
			mApiServices = apiServices;
        }

        /// <summary>
        /// depth and contentFilter are passed into CategorySearchParams unchanged; this method does
        /// not interpret them.
        /// </summary>
        public async Task<CategorySearchResult> SearchCategory(string categoryId, int depth,
            CategoryContentFilter contentFilter)
        {
            try
            {
                var queryParams = new CategorySearchParams
                {
                    RootId = categoryId,
                    Depth = depth,
                    ContentFilter = contentFilter
                };

                var categoryResult = await mApiServices.GetCatalogApiClient().GetCategory(
                    MarketManager.CurrentMarketCode, queryParams);

                return new CategorySearchResult { Category = categoryResult };
            }
            catch (Exception)
            {
                return CategorySearchResult.GenericError();
            }
        }

		public async Task<SparePartsSearchResult> GetSparePartsForCategory(string categoryId, int? 
            limit = null)
        {
            try
            {
                // Spare parts and products are built from the same filter and sort, so both lists
                // cover the same category subtree in the same order.
                var queryParams = CreateProductSearchParams(categoryId, limit);
                var sparePartsResult = await mApiServices.GetCatalogApiClient().SearchSparePart(
                    MarketManager.CurrentMarketCode, queryParams);

                return SparePartsSearchResult.CreateWithSearch(sparePartsResult);
            }
            catch (Exception)
            {
                return SparePartsSearchResult.GenericError();
            }
        }

        public async Task<ProductSearchResult> GetProductsForCategory(string categoryId, int? 
            limit = null)
        {
            try
            {
                var queryParams = CreateProductSearchParams(categoryId, limit);

                var productResult = await mApiServices.GetCatalogApiClient().SearchProduct(
                    MarketManager.CurrentMarketCode, queryParams);

                return ProductSearchResult.CreateWithSearch(productResult);
            }
            catch (Exception)
            {
                return ProductSearchResult.GenericError();
            }
        }

        /// <summary>
        /// For categoryId "abc" this yields the filter categories.id: subtree("abc") and the sort
        /// categoryOrderHints.abc+asc. The same filter string is set both as Filter and as
        /// FilterQuery, and a null limit is passed on as null.
        /// </summary>
        static ProductSearchParams CreateProductSearchParams(string categoryId, int? 
            limit = null)
        {
            var filter = $"categories.id: subtree(\"{categoryId}\")";
            var sort = $"categoryOrderHints.{categoryId}+asc";
            return new ProductSearchParams
            {
                Limit = limit,
                Filter = filter,
                FilterQuery = filter,
                Sort = sort
            };
        }
    }
}
