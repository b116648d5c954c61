/*
 * Declares image recognition calls with the same signatures as IImageRecognitionApiClient:
 * fetching a market's home resource, uploading image bytes to a given predictions URL, and sending
 * back a prediction.
 */
using System.Threading.Tasks;
using LandeRel.Common.Models.ImageRecognitionApi;
using LandeRel.ImageRecognition;
using Refit;

namespace LandeRel.Common.Services
{
    public interface IImageRecognitionService
    {
        [Get("/api")]
        Task<HomeResult> GetHome(string marketCode);

        Task<PredictionResult> UploadImage(string marketCode, string actuatorsPredictionsPostUrl, byte[] imageBytes);

        [Put("/api/Actuators/Predictions/{PredictionId}")]
        PredictionResult UploadPrediction(string marketCode, PredictionDto predictionDto);
    }
}
