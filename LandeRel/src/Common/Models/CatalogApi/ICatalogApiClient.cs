/*
 * Declares the catalog HTTP endpoints as a Refit interface: Refit builds the implementation, fills
 * each route placeholder from the argument of the same name and deserializes the JSON response
 * into the returned type. Every route begins with a localization segment, which the text search
 * fills with the current market code.
 */
using System.Threading.Tasks;
using Refit;

namespace LandeRel.Common.Models.CatalogApi
{
    [Headers("Content-Type: application/json")]
    public interface ICatalogApiClient
    {
        [Get("/{localization}/categories/{*queryParams}")]
        Task<CategoryDefinition> GetCategory(string localization, CategorySearchParams queryParams);

        [Get("/{localization}/products/{productId}")]
        Task<ProductDefinition> GetProduct(string localization, string productId);

        [Get("/{localization}/products/article/{articleNumber}")]
        Task<ProductDefinition> GetProductByArticle(string localization, string articleNumber);

        /// <summary>
        /// Used by the text search with term, limit, offset and fuzzy flag; spare part search below
        /// takes the same parameter type.
        /// </summary>
        [Get("/{localization}/products{*queryParams}")]
        Task<ProductSearch> SearchProduct(string localization, ProductSearchParams queryParams);

        [Get("/{localization}/spareparts{*queryParams}")]
        Task<SparePartSearch> SearchSparePart(string localization, ProductSearchParams queryParams);

        [Get("/{localization}/spareparts/{sparePartId}")]
        Task<SparePartDefinition> GetSparePart(string localization, string sparePartId);

    }
}
