/*
 * Holds the display state of one product-finder item: a name, a description, two image sources, an
 * image title, continue-button text and a selection flag. The constructor hands the app, page
 * context and ProductFinderDataItem to DataItemViewModel and sets nothing itself, so every text
 * starts null and IsSelected starts false until a caller assigns them. Each setter passes its
 * backing field by reference to the base class's SetValue.
 */
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.SparePartsApi;

namespace LandeRel.ProductIdentification
{
    public class ItemViewModel : DataItemViewModel
    {
        private string mDescription;
        private string mImageSource;
        private string mName;
        private string mSecondImageSource;
        private bool mIsSelected;
        private string mContinueButtonText;
        private string mImageTitleText;

        /// <summary>
        /// Adds no setup of its own; the data item goes only to the base constructor.
        /// </summary>
        public ItemViewModel(IApp app, IPageInteractionContext context, ProductFinderDataItem productFinderDataItem) : base(app, context, productFinderDataItem)
        {

        }

        public string ImageSource
        {
            get => mImageSource;
            set => SetValue(ref mImageSource, value);
        }

        /// <summary>
        /// The one non-text value here, false until set.
        /// </summary>
        public bool IsSelected
        {
            get => mIsSelected;
            set => SetValue(ref mIsSelected, value);
        }

        public string SecondImageSource
        {
            get => mSecondImageSource;
            set => SetValue(ref mSecondImageSource, value);
        }

        public string Name
        {
            get => mName;
            set => SetValue(ref mName, value);
        }

        public string Description
        {
            get => mDescription;
            set => SetValue(ref mDescription, value);
        }

        public string ContinueButtonText
        {
            get => mContinueButtonText;
            set => SetValue(ref mContinueButtonText, value);
        }

        public string ImageTitleText
        {
            get => mImageTitleText;
            set => SetValue(ref mImageTitleText, value);
        }
    }
}
