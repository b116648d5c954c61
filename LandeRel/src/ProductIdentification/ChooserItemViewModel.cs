/*
 * View model for one option in a chooser list. Its type and base image path are fixed at
 * construction, and it carries bindable display text, an image, a selection flag and an
 * image-recognition flag. The commands are left for the creator to assign. The image-recognition
 * toggle is kept in stored preferences rather than in a field.
 */
using System.Windows.Input;
using LandeRel.Common.Infrastructure;
using LandeRel.Resources;

namespace LandeRel.ProductIdentification
{
    public class ChooserItemViewModel : BaseViewModel
    {
        private readonly string mBaseImageSource;
        private readonly string mType;
        private string mDescription;
        private string mImageSource;
        private bool mIsSelected;
        private string mName;
        private string mSecondDescription;
        private bool mHasImageRecognition;

        /// <summary>
        /// The type and base image source are set only here and exposed read-only afterwards.
        /// </summary>
        public ChooserItemViewModel(IApp app, IPageInteractionContext context, string type, string baseImageSource) :
            base(app, context)
        {
            mType = type;
            mBaseImageSource = baseImageSource;
        }

        internal string BaseImageSource => mBaseImageSource;

        public bool HasImageRecognition
        {
            get => mHasImageRecognition;
            set => SetValue(ref mHasImageRecognition, value);
        }

        public bool OpenImageRecognition
        {
            // The getter reads the preference, defaulting to true when nothing is stored. The
            // setter writes the bool's string form under the same key. All instances share this
            // one key, so toggling it on one item changes it for every item.
            get => PreferencesProvider.GetBoolean(PreferenceKeys.OpenCisternImageRecognition, true);
            set => PreferencesProvider.Set(PreferenceKeys.OpenCisternImageRecognition, value.ToString());
        }

        public string Type => mType;

        public bool IsSelected
        {
            get => mIsSelected;
            set => SetValue(ref mIsSelected, value);
        }

        public string Name
        {
            get => mName;
            set => SetValue(ref mName, value);
        }

        public string TutorialImageRecognitionToggleTitle => Strings.TutorialImageRecognitionToggleTitle;

        public string TutorialImageRecognitionToggleText => Strings.TutorialImageRecognitionToggleDesc;

        public string Description
        {
            get => mDescription;
            set => SetValue(ref mDescription, value);
        }

        public string SecondDescription
        {
            get => mSecondDescription;
            set => SetValue(ref mSecondDescription, value);
        }

        public string ImageSource
        {
            get => mImageSource;
            set => SetValue(ref mImageSource, value);
        }

        /// <summary>
        /// Both commands are assigned from outside and stay null until the creator sets them.
        /// </summary>
        public ICommand TapGestureCommand { get; set; }

        public ICommand ContinueCommand { get; set; }
    }
}
