using LandeRel.Common.Models.CatalogApi;
using Refit;
using System.Threading.Tasks;

namespace LandeRel.Common.Services
{
    /// <summary>
    /// Refit client; {localization} fills the first path segment of every route.
    /// </summary>
    public interface ICatalogApiClient
    {
        /// <summary>
        /// Gets the category by id.
        /// </summary>
        /// <param name="localization">The localization.</param>
        /// <param name="queryParams">The query parameters.</param>
        /// <returns>Task;CategoryDefinition.</returns>
        [Get("/{localization}/categories")]
        Task<CategoryDefinition> GetCategory(string localization, CategorySearchParams queryParams);

        /// <summary>
        /// Gets the product by id.
        /// </summary>
        /// <param name="localization">The localization.</param>
        /// <param name="productId">The product identifier.</param>
        /// <returns>Task;ProductDefinition.</returns>
        [Get("/{localization}/products/{productId}")]
        Task<ProductDefinition> GetProduct(string localization, string productId);

        /// <summary>
        /// Gets the product by article number.
        /// </summary>
        /// <param name="localization">The localization.</param>
        /// <param name="articleNumber">The article number.</param>
        /// <returns>Task;ProductDefinition.</returns>
        [Get("/{localization}/articles/{articleNumber}")]
        Task<ProductDefinition> GetProductByArticle(string localization, string articleNumber);

        /// <summary>
        /// Searches for product.
        /// </summary>
        /// <param name="localization">The localization.</param>
        /// <param name="queryParams">The query parameters.</param>
        /// <returns></returns>
        [Get("/{localization}/products/search")]
        Task<ProductSearch> SearchProduct(string localization, ProductSearchParams queryParams);

        /// <summary>
        /// Searches for spare part.
        /// </summary>
        /// <param name="localization">The localization.</param>
        /// <param name="queryParams">The query parameters.</param>
        /// <returns></returns>
        [Get("/{localization}/spare-parts/search")]
        Task<SparePartSearch> SearchSparePart(string localization, ProductSearchParams queryParams);

        /// <summary>
        /// Gets the spare part by id.
        /// </summary>
        /// <param name="localization">The localization.</param>
        /// <param name="sparePartId">The spare part identifier.</param>
        /// <returns></returns>
        [Get("/{localization}/spare-parts/{sparePartId}")]
        Task<SparePartDefinition> GetSparePart(string localization, string sparePartId);
    }
}
