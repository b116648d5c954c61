/*
 * Holds one item's image source, two text lines and tap command, each a property whose setter
 * stores the value through the base class SetValue.
 */
using System.Windows.Input;
using LandeRel.Common.Infrastructure;

namespace LandeRel.More
{
    public class MoreItemViewModel : BaseViewModel
    {
        private string mImageSource;
        private string mFirstText;
        private string mSecondText;
        private ICommand mTapGestureCommand;

        /// <summary>
        /// Only forwards app and context to the base; every field stays null until set.
        /// </summary>
        public MoreItemViewModel(IApp app, IPageInteractionContext context) : base(app, context)
        {
            
        }

        public string ImageSource
        {
            get => mImageSource;
            set => SetValue(ref mImageSource, value);
        }

        public string FirstText
        {
            get => mFirstText;
            set => SetValue(ref mFirstText, value);
        }

        public string SecondText
        {
            get => mSecondText;
            set => SetValue(ref mSecondText, value);
        }

        /// <summary>
        /// Nothing here creates the command, so it stays null until a caller assigns one.
        /// </summary>
        public ICommand TapGestureCommand
        {
            get => mTapGestureCommand;
            set => SetValue(ref mTapGestureCommand, value);
        }
    }
}
