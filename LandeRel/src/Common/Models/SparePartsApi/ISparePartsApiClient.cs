/*
 * Refit interface for spare-part data: an EAN lookup that takes no market, plus market-scoped
 * product finders, their data items and image recognition mappings. The last two calls pass a type
 * value into the query string.
 */
using System.Threading.Tasks;
using Refit;

namespace LandeRel.Common.Models.SparePartsApi
{
    [Headers("Content-Type: application/json")]
    public interface ISparePartsApiClient
    {
        [Get("/ean/{ean}")]
        Task<CatalogApi.EanSearch> SearchEan(string ean);

        [Get("/market/{marketCode}/spareparts/product/productfinders")]
        Task<ProductFinders> GetProductfinders(string marketCode);

        [Get("/market/{marketCode}/spareparts/product/items?type={type}")]
        Task<ProductFinderDataItems> GetData(string marketCode, string type);

        [Get("/market/{marketCode}/spareparts/article/recognition?type={type}")]
        Task<ImageRecognitionMappings> GetImageRecognitionMappings(string marketCode, string type);
    }
}
