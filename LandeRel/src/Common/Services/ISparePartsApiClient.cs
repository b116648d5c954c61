using System.Threading.Tasks;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Models.SparePartsApi;
using Refit;

namespace LandeRel.Common.Services
{
    /// <summary>
    /// Refit client; every product finder and mapping route is keyed by market code.
    /// </summary>
    public interface ISparePartsApiClient
    {
        /// <summary>
        /// Searches for EAN.
        /// </summary>
        /// <param name="ean">The EAN.</param>
        /// <returns></returns>
        [Get("/GetEanJson/{ean}")]
        Task<EanSearch> SearchEan(string ean);

        /// <summary>
        /// Gets the product finders overview json.
        /// </summary>
        /// <param name="marketCode">The market code.</param>
        /// <returns></returns>
        [Get("/productfinders/data/{marketCode}")]
        Task<ProductFinders> GetProductfinders(string marketCode);

        /// <summary>
        /// Gets the product finder data.
        /// </summary>
        /// <param name="marketCode">The market code.</param>
        /// <param name="type">The product finder type.</param>
        /// <returns></returns>
        [Get("/productfinder/data/{marketCode}/{type}")]
        Task<ProductFinderDataItems> GetData(string marketCode, string type);

        /// <summary>
        /// Gets the image recognition mappings.
        /// </summary>
        /// <param name="marketCode">The market code.</param>
        /// <param name="type">The image recognition type.</param>
        /// <returns></returns>
        [Get("/imagerecognition/mapping/{marketCode}/{type}")]
        Task<ImageRecognitionMappings> GetImageRecognitionMappings(string marketCode, string type);
    }
}
