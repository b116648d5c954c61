/*
 * Fetches one catalog product definition asynchronously for a market by its product key.
 */
using System.Threading.Tasks;
using LandeRel.Common.Models.CatalogApi;
using PropertyChanged;

namespace LandeRel.Common.Services
{
    public interface IProductSearchService
    {
        Task<ProductDefinition> GetProduct(string marketCode, string productKey);
    }
}
