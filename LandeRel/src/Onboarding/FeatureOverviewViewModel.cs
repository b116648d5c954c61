/*
 * Holds the title, description and image source for one onboarding feature as string properties,
 * each setter handing its backing field and the new value to the base class's SetValue.
 */
using LandeRel.Common.Infrastructure;

namespace LandeRel.Onboarding
{
    public class FeatureOverviewViewModel
        : BaseViewModel
    {
        /// <summary>
        /// Adds no setup of its own; the app and page context go straight to the base class.
        /// </summary>
        public FeatureOverviewViewModel(
            IApp app,
            IPageInteractionContext context) : base(
                    app,
                    context)
        {
        }

        public string FeatureTitle
        {
            get => mFeatureTitle;
            set => SetValue(ref mFeatureTitle, value);
        }

        public string FeatureDescription
        {
            get => mFeatureDescription;
            set => SetValue(ref mFeatureDescription, value);
        }

        public string ImageSource
        {
            get => mImageSource;
            set => SetValue(ref mImageSource, value);
        }

        private string mFeatureTitle;
        private string mFeatureDescription;
        private string mImageSource;
    }
}
