/*
 * Fetches product finder data, product finder lists and image recognition mappings from the spare
 * parts API. Each call is wrapped in a result object. Every method returns a GenericError result
 * when the API returns null or throws, and never lets the exception escape. The non-Async methods
 * block on .Result. Unlike OnlineSettingsService, no method checks network access first, so being
 * offline shows up only as a failed request.
 */
using System;
using System.Threading.Tasks;
using LandeRel.Common.Models;
using LandeRel.Common.Models.SparePartsApi;

namespace LandeRel.Common.Services
{
    public class ProductIdentificationService : IProductIdentificationService
    {
        private readonly IApiServices mApiServices;

        public ProductIdentificationService(IApiServices apiServices)
        {
            mApiServices = apiServices;
        }

        public ProductFinderDataItemsResult GetData(string marketCode, string type)
        {
            try
            {
                // .Result waits synchronously. Any failure, including the proxy's forced "broken"
                // exception, is caught below and becomes a generic error.
                ProductFinderDataItems productFinderDataItems = mApiServices.GetSparePartsApiClient().GetData(marketCode, type).Result;
                if (productFinderDataItems == null)
                {
                    return BaseResult<ProductFinderDataItemsResult>.GenericError();
                }
                return new ProductFinderDataItemsResult(productFinderDataItems);
            }
            catch (Exception)
            {
                //handle any errors
                return BaseResult<ProductFinderDataItemsResult>.GenericError();
            }
        }

        /// <summary>
        /// Gives the same results as GetData but awaits the request instead of blocking the caller.
        /// </summary>
        public async Task<ProductFinderDataItemsResult> GetDataAsync(string marketCode, string type)
        {
            try
            {
                ProductFinderDataItems productFinderDataItems = await mApiServices.GetSparePartsApiClient().GetData(marketCode, type);
                if (productFinderDataItems == null)
                {
                    return BaseResult<ProductFinderDataItemsResult>.GenericError();
                }
                return new ProductFinderDataItemsResult(productFinderDataItems);
            }
            catch (Exception)
            {
                //handle any errors
                return BaseResult<ProductFinderDataItemsResult>.GenericError();
            }
        }

        public ProductFindersResult GetProductfinders(string marketCode)
        {
            try
            {
                ProductFinders productFinders = mApiServices.GetSparePartsApiClient().GetProductfinders(marketCode).Result;
                if (productFinders == null)
                {
                    return BaseResult<ProductFindersResult>.GenericError();
                }
                return new ProductFindersResult(productFinders);
            }
            catch (Exception)
            {
                //handle any errors
                return BaseResult<ProductFindersResult>.GenericError();
            }
        }
        /// <summary>
        /// Gives the same results as GetProductfinders but awaits the request instead of blocking
        /// the caller.
        /// </summary>
        public async Task<ProductFindersResult> GetProductfindersAsync(string marketCode)
        {
            try
            {
                ProductFinders productFinders = await mApiServices.GetSparePartsApiClient().GetProductfinders(marketCode);
                if (productFinders == null)
                {
                    return BaseResult<ProductFindersResult>.GenericError();
                }
                return new ProductFindersResult(productFinders);
            }
            catch (Exception)
            {
                //handle any errors
                return BaseResult<ProductFindersResult>.GenericError();
            }
        }

        /// <summary>
        /// Only a blocking version exists for the mappings. It follows the same null and exception
        /// handling as the other methods.
        /// </summary>
        public ImageRecognitionMappingsResult GetImageRecognitionMappings(string marketCode, string type)
        {
            try
            {
                ImageRecognitionMappings imageRecognitionMappings = mApiServices.GetSparePartsApiClient().GetImageRecognitionMappings(marketCode, type).Result;
                if (imageRecognitionMappings == null)
                {
                    return BaseResult<ImageRecognitionMappingsResult>.GenericError();
                }
                return new ImageRecognitionMappingsResult(imageRecognitionMappings);
            }
            catch (Exception)
            {
                //handle any errors
                return BaseResult<ImageRecognitionMappingsResult>.GenericError();
            }
        }
    }
}
