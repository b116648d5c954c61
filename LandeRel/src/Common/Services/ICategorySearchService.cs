using System.Threading.Tasks;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using PropertyChanged;

namespace LandeRel.Common.Services
{
    /// <summary>
    /// Without a contentFilter argument only products are searched.
    /// </summary>
    public interface ICategorySearchService
    {
        /// <summary>
        /// Searches for category.
        /// </summary>
        /// <param name="categoryId">The category identifier.</param>
        /// <param name="depth">The depth.</param>
        /// <param name="contentFilter">Category content filter.</param>
        /// <returns></returns>
        Task<CategorySearchResult> SearchCategory(string categoryId, int depth, CategoryContentFilter contentFilter = CategoryContentFilter.Products);

        /// <summary>
        /// Gets all spare parts in a category and its sub categories.
        /// </summary>
        /// <param name="categoryId">The category id to get spare parts from.</param>
        /// <param name="limit">Maximum number of results to return. -1 = fetch all results,
        /// null/undefined = use boxes configuration value for limit.</param>
        /// <returns></returns>
        Task<SparePartsSearchResult> GetSparePartsForCategory(string categoryId, int? limit = default);

        /// <summary>
        /// Get a list of all products in a category and its sub categories.
        /// </summary>
        /// <param name="categoryId">The category id to get products from.</param>
        /// <param name="limit">Maximum number of results to return. -1 = fetch all results,
        /// null/undefined = use boxes configuration value for limit.</param>
        /// <returns></returns>
        Task<ProductSearchResult> GetProductsForCategory(string categoryId, int? limit = default);
    }
}
