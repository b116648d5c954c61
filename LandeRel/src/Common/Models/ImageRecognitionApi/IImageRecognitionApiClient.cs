/*
 * Refit interface for a market's image recognition service, scoped by marketCode in each route.
 * The start data call and the prediction post both carry the actuators type in the query string.
 */
using System.Threading.Tasks;
using Refit;

namespace LandeRel.Common.Models.ImageRecognitionApi
{
    [Headers("Content-Type: application/json")]
    public interface IImageRecognitionApiClient
    {
        [Get("/market/{marketCode}/spareparts/article?type=actuators")]
        Task<HomeResult> GetHome(string marketCode);

        // obsolete with the predict-function
        [Headers("Content-Type: multipart/form-data")]
        [Multipart]
        Task<PredictionResult> UploadImage(string marketCode, string actuatorsPredictionsPostUrl, [AliasAs("image")] byte[] imageBytes);
        
        /// <summary>
        /// Posts a PredictionDto for the given market and returns the service's PredictionResult.
        /// </summary>
        [Post("/market/{marketCode}/spareparts/article/predictions?type=actuators")]
        Task<PredictionResult> UploadPrediction(string marketCode, PredictionDto predictionDto);
    }
}
