using System.Threading.Tasks;
using LandeRel.Common.Models;
using PropertyChanged;

namespace LandeRel.Common.Services
{
    /// <summary>
    /// Each synchronous method reads only from file, while its async counterpart may also go
    /// online.
    /// </summary>
    public interface IProductIdentificationService
    {
        /// <summary>
        /// Gets the product finders overview data from file.
        /// </summary>
        /// <returns></returns>
        ProductFindersResult GetProductfinders(string marketCode);
        /// <summary>
        /// Gets the product finders overview data from file or online source.
        /// </summary>
        /// <returns></returns>
        Task<ProductFindersResult> GetProductfindersAsync(string marketCode);
        /// <summary>
        /// Gets the product finder data from file.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        ProductFinderDataItemsResult GetData(string marketCode, string type);
        /// <summary>
        /// Gets the product finder data from file or online source.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        Task<ProductFinderDataItemsResult> GetDataAsync(string marketCode, string type);

        /// <summary>
        /// Gets the image recognition mappings result.
        /// </summary>
        /// <param name="type">The type.</param>
        ImageRecognitionMappingsResult GetImageRecognitionMappings(string marketCode, string type);
    }
}
