/*
 * Fetches one spare part definition from the catalog asynchronously by its spare part id.
 */
using System.Threading.Tasks;
using LandeRel.Common.Models.CatalogApi;
using PropertyChanged;

namespace LandeRel.Common.Services
{
    public interface ISparePartsSearchService
    {
        Task<SparePartDefinition> SearchSparePartById(string sparePartId);
    }
}
