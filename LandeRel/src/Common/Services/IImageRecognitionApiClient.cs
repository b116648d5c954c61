/*
 * Refit client for image recognition: GETs a market's home resource, uploads image bytes to a
 * caller-supplied predictions URL, and PUTs a prediction back.
 */
using System.Threading.Tasks;
using LandeRel.Common.Models.ImageRecognitionApi;
using Refit;

namespace LandeRel.Common.Services
{
	public interface IImageRecognitionApiClient
	{
		[Get("/api")]
		Task<HomeResult> GetHome(string marketCode);

        Task<PredictionResult> UploadImage(string marketCode, string actuatorsPredictionsPostUrl, byte[] imageBytes);

        [Put("/api/Actuators/Predictions/{PredictionId}")]
        PredictionResult UploadPrediction(string marketCode, PredictionDto predictionDto);
    }
}
