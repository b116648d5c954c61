/*
 * Result wrapping a PredictionDto; the parameterless constructor, called by BaseResult's error
 * factories, gives Data an empty PredictionDto rather than null.
 */
namespace LandeRel.Common.Models.ImageRecognitionApi
{
    public class PredictionResult : BaseResult<PredictionResult>
    {
        public PredictionResult(PredictionDto predictionDto)
        {
            Data = predictionDto;
        }

        public PredictionResult()
        {
            Data = new PredictionDto();
        }

        public PredictionDto Data { get; }
    }
}
