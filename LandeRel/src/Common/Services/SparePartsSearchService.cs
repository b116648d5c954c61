/*
 * Looks up a spare part by id through the catalog API client, always for the market that is
 * current at call time. No exceptions are caught, so request failures reach the caller.
 */
using System.Threading.Tasks;

using LandeRel.Common.Models.CatalogApi;
using LandeRel.Resources;

namespace LandeRel.Common.Services
{
    public class SparePartsSearchService : ISparePartsSearchService
    {
        private readonly IApiServices mApiServices;

        public SparePartsSearchService(IApiServices apiServices)
        {
            mApiServices = apiServices;
        }

        public async Task<SparePartDefinition> SearchSparePartById(string sparePartId)
        {
            return await mApiServices.GetCatalogApiClient().GetSparePart(MarketManager.CurrentMarketCode, sparePartId);
        }
    }
}
