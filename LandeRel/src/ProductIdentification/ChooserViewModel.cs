/*
 * Abstract base for product-finder pages that hold a list of chooser items and keep each item's
 * IsSelected flag matching the currently selected item.
 */
using System.Collections.Generic;
using LandeRel.Common.Infrastructure;

namespace LandeRel.ProductIdentification
{
    public abstract class ChooserViewModel : BaseProductFinderViewModel
    {
        private List<ChooserItemViewModel> mChooserItemViewModels;
        private ChooserItemViewModel mSelectedChooserItemViewModel;

        public ChooserViewModel(IApp app, IPageInteractionContext context)
            : base(app, context)
        {
        }

        public List<ChooserItemViewModel> ChooserItemViewModels { get { return mChooserItemViewModels; } set { SetValue(ref mChooserItemViewModels, value); } }
        public virtual ChooserItemViewModel SelectedChooserItemViewModel
        {
            get { return mSelectedChooserItemViewModel; }
            set
            {
                // Only the item equal to the new value gets IsSelected set to true, so assigning
                // null clears every flag. ChooserItemViewModels must be set first, since iterating
                // a null list throws.
                foreach (ChooserItemViewModel vm in ChooserItemViewModels) vm.IsSelected = vm == value;
                SetValue(ref mSelectedChooserItemViewModel, value);
            }
        }
    }
}
