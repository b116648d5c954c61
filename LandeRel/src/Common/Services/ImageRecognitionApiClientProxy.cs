/*
 * Wraps another image-recognition client and forwards each call unless
 * AppSettings.IsImageRecognitionApiBroken is set, in which case it throws an ApplicationException
 * instead. These methods are not async, so the exception is thrown directly at the call site
 * rather than inside a returned Task. Callers therefore need the call itself inside their try
 * block.
 */
using System.Threading.Tasks;
using Refit;
using LandeRel.Common.Models.ImageRecognitionApi;

namespace LandeRel.Common.Services
{
    public class ImageRecognitionApiClientProxy: IImageRecognitionApiClient
	{
	    private const string ErrorMessage = "IImageRecognitionApiClient is configured to be broken in Debug mode";
	    
		private readonly IImageRecognitionApiClient mRealImageRecognitionApiClient;

	    public ImageRecognitionApiClientProxy(IImageRecognitionApiClient imageRecognitionApiClient)
		{
			mRealImageRecognitionApiClient = imageRecognitionApiClient;
		}

		/// <summary>
		/// The wrapped client's Task is returned without awaiting, so its own failures reach the
		/// caller unchanged.
		/// </summary>
		public Task<HomeResult> GetHome(string marketCode)
		{
			if (AppSettings.IsImageRecognitionApiBroken)
			{
				throw new System.ApplicationException(ErrorMessage);
			}

			return mRealImageRecognitionApiClient.GetHome(marketCode);
		}
		
		public Task<PredictionResult> UploadImage(string marketCode,
			string actuatorsPredictionsPostUrl, byte[] imageBytes)
		{
			if (AppSettings.IsImageRecognitionApiBroken)
			{
				throw new System.ApplicationException(ErrorMessage);
			}

            return mRealImageRecognitionApiClient.UploadImage(marketCode, actuatorsPredictionsPostUrl, imageBytes);
		}

		public PredictionResult UploadPrediction(string marketCode, PredictionDto predictionDto)
		{
			if (AppSettings.IsImageRecognitionApiBroken)
			{
				throw new System.ApplicationException(ErrorMessage);
			}

            return mRealImageRecognitionApiClient.UploadPrediction(marketCode, predictionDto);
		}
    }
}
