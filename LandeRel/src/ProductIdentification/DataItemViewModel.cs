/*
 * Abstract base for view models that each stand for one ProductFinderDataItem: the item is handed
 * in with the app and page context and kept for the object's lifetime.
 */
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.SparePartsApi;

namespace LandeRel.ProductIdentification
{
    public abstract class DataItemViewModel : BaseViewModel
    {
        public DataItemViewModel(IApp app, IPageInteractionContext context,
            ProductFinderDataItem productFinderDataItem) : base(app, context)
        {
            mProductFinderDataItem = productFinderDataItem;
        }

        private readonly ProductFinderDataItem mProductFinderDataItem;
        public ProductFinderDataItem ProductFinderDataItem => mProductFinderDataItem;
    }
}
