/*
 * Holds the state of a fullscreen gallery shown as a modal page: the items, the selected position
 * and whether the current item is zoomed. While zoomed, swiping and the carousel indicator are
 * off. They also stay off when there is one item or none. The close command pops the modal page
 * with animation.
 */
using System.Collections;
using System.Threading.Tasks;
using System.Windows.Input;
using LandeRel.Common.Infrastructure;

namespace LandeRel.Common.Views
{
    public class FullscreenGalleryPageViewModel : BaseViewModel
    {
        private bool mIsZoomed;
        private ICollection mItemsSource;
        private int mSelectedIndex;

        public FullscreenGalleryPageViewModel(IApp app, IPageInteractionContext context, ICollection itemsSource, int selectedIndex) : base(app, context)
        {
            ItemsSource = itemsSource;
            SelectedIndex = selectedIndex;
            CloseCommand = new AsyncCommand(ClosePage);
        }

        public ICollection ItemsSource
        {
            get => mItemsSource;
            set => SetValue(ref mItemsSource, value);
        }

        public int SelectedIndex
        {
            get => mSelectedIndex;
            set => SetValue(ref mSelectedIndex, value);
        }

        public ICommand CloseCommand { get; }

        public bool ShowCarouselIndicator => !IsZoomed && mItemsSource.Count > 1;

        public bool CanSwipe => !IsZoomed && mItemsSource.Count > 1;

        public bool IsZoomed
        {
            get => mIsZoomed;
            set
            {
                SetValue(ref mIsZoomed, value);
                // SetValue only announces IsZoomed. CanSwipe and ShowCarouselIndicator are derived
                // from it, so their change notices are raised here too. Without them, bindings
                // would keep swiping enabled while zoomed.
                RaisePropertyChanged(nameof(CanSwipe));
                RaisePropertyChanged(nameof(ShowCarouselIndicator));
            }
        }

        private async Task ClosePage()
        {
            await Context.Navigation.PopModalAsync(true);
        }
    }
}
