/*
 * Item view model that adds an image recognition PredictionDto to the data item passed up to
 * ItemViewModel; both are fixed at construction, and the prediction has no setter.
 */
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.ImageRecognitionApi;
using LandeRel.Common.Models.SparePartsApi;

namespace LandeRel.ProductIdentification
{
    public class PredictionItemViewModel : ItemViewModel
    {
        public PredictionItemViewModel(IApp app, IPageInteractionContext context,
            ProductFinderDataItem productFinderDataItem, PredictionDto predictionDto) : base(app, context,
            productFinderDataItem)
        {
            PredictionDto = predictionDto;
        }

        public PredictionDto PredictionDto { get; }
    }
}
