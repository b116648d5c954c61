/*
 * Exposes the image-recognition calls through whichever client IApiServices supplies, asking for
 * it again on each call. Each client call sits inside a try block. Exceptions thrown at the call
 * site, as the debug proxy does, and exceptions raised while awaiting are both turned into the
 * matching GenericError result.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Models.ImageRecognitionApi;
using LandeRel.Resources;

namespace LandeRel.Common.Services
{
	public class ImageRecognitionService: IImageRecognitionService
	{
		private readonly IApiServices mApiServices;

		public ImageRecognitionService(IApiServices apiServices)
        {
			mApiServices = apiServices;
        }
		
        public async Task<HomeResult> GetHome(string marketCode)
        {
            try
            {
                return await mApiServices.GetImageRecognitionApiClient().GetHome(marketCode);
            }
            catch (Exception)
            {
                return HomeResult.GenericError();
            }
        }

		public async Task<PredictionResult> UploadImage(string marketCode, string actuatorsPredictionsPostUrl,
		                                                byte[] imageBytes)
		{
            try
            {
                return await mApiServices.GetImageRecognitionApiClient().UploadImage(marketCode, actuatorsPredictionsPostUrl, imageBytes);
            }
            catch (Exception)
            {
                return PredictionResult.GenericError();
            }
		}

		public PredictionResult UploadPrediction(string marketCode, PredictionDto predictionDto)
		{
            try
            {
                // The client call here is synchronous, so the caller waits for the whole request
                // before getting a result.
                return mApiServices.GetImageRecognitionApiClient().UploadPrediction(marketCode, predictionDto);
            }
            catch (Exception)
            {
                return PredictionResult.GenericError();
            }
        }
    }
}
