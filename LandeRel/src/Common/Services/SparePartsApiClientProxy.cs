/*
 * Wraps the real spare parts API client and forwards every call to it unchanged, unless
 * AppSettings.IsSparePartsApiBroken is set. In that case each method throws ApplicationException
 * instead of calling the real client.
 */
using System;
using System.Threading.Tasks;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Models.SparePartsApi;

namespace LandeRel.Common.Services
{
    public class SparePartsApiClientProxy : ISparePartsApiClient
    {
        private const string sErrorMessage = "ISparePartsApiClient is configured to be broken in Debug mode";

        private readonly ISparePartsApiClient mRealSparePartsApiClient;

        public SparePartsApiClientProxy(ISparePartsApiClient sparePartsApiClient)
        {
            mRealSparePartsApiClient = sparePartsApiClient;
        }

        public Task<ProductFinderDataItems> GetData(string marketCode, string type)
        {
            if (AppSettings.IsSparePartsApiBroken)
                throw new ApplicationException(sErrorMessage);
            return mRealSparePartsApiClient.GetData(marketCode, type);
        }

        public Task<ImageRecognitionMappings> GetImageRecognitionMappings(string marketCode, string type)
        {
            if (AppSettings.IsSparePartsApiBroken)
                throw new ApplicationException(sErrorMessage);
            return mRealSparePartsApiClient.GetImageRecognitionMappings(marketCode, type);
        }

        public Task<ProductFinders> GetProductfinders(string marketCode)
        {
            if (AppSettings.IsSparePartsApiBroken)
                throw new ApplicationException(sErrorMessage);
            return mRealSparePartsApiClient.GetProductfinders(marketCode);
        }

        /// <summary>
        /// Because this method is async, the forced exception is stored in the returned task and
        /// surfaces when the task is awaited. The other methods are not async, so they throw at the
        /// call itself.
        /// </summary>
        public async Task<EanSearch> SearchEan(string ean)
        {
            if (AppSettings.IsSparePartsApiBroken)
                throw new ApplicationException(sErrorMessage);
            return await mRealSparePartsApiClient.SearchEan(ean);
        }
    }
}
