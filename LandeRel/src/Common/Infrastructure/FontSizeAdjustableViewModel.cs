using System.Windows.Input;
using Xamarin.Forms;

namespace LandeRel.Common.Infrastructure
{
    /// <summary>
    /// Base of the pages whose text size the user can change in a speech bubble.
    /// </summary>
    public abstract class FontSizeAdjustableViewModel : BaseAvailableViewModel
    {
        private bool mFontSizeBubbleVisible;

        protected FontSizeAdjustableViewModel(IApp app, IPageInteractionContext context) : base(app, context)
        {
            OpenFontSizeControlCommand = new Command(() => FontSizeBubbleVisible = true);
            CloseFontSizeControlCommand = new Command(() => FontSizeBubbleVisible = false);
        }

        public ICommand OpenFontSizeControlCommand { get; }

        public ICommand CloseFontSizeControlCommand { get; }

        /// <summary>
        /// Whether the text size bubble is shown.
        /// </summary>
        public bool FontSizeBubbleVisible
        {
            get => mFontSizeBubbleVisible;
            set => SetValue(ref mFontSizeBubbleVisible, value);
        }
    }
}
