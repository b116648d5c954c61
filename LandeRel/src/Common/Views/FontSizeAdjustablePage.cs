using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LandeRel.Common.Views
{
    public abstract class FontSizeAdjustablePage : BaseContentPage
    {
        private ToolbarItem mTextSizeItem;

        protected abstract View BubbleView { get; }

        protected void UpdateFontSizeControl(ToolbarItem textSizeItem)
        {
            // Stored first because UpdateBubbleMargin reads it to find the item's position.
            mTextSizeItem = textSizeItem;

            BubbleView.BindingContext = new SpeechBubbleViewModel(Get<Infrastructure.IApp>(), Get<Infrastructure.IPageInteractionContext>());
            UpdateBubbleMargin();
        }

        private void UpdateBubbleMargin()
        {
            // Calculate margin and align it to the position of the text size item.
            var bubbleMargin = new Thickness(0);
            // Secondary items sit in the overflow menu, not on the bar, so they take no slot.
            var toolbarItems = ToolbarItems.Where(toolbarItem => toolbarItem.Order != ToolbarItemOrder.Secondary).ToList();
            // Counts slots from the right edge, so the rightmost item gives 1. With three items
            // and text size at index 1 this gives 2, and on iOS the margin is 1.5*14 + 14 = 35.
            var textSizeCount = toolbarItems.Count - toolbarItems.IndexOf(mTextSizeItem);

            // Number, width per ToolbarItem.
            const int width = 14;

            // Some space between each item.
            var space = DeviceInfo.Platform == DevicePlatform.Android ? 6 : 14;

            // On android an overflow item is visible whenever there is at least one secondary item, so correct the position.
            var overflowCorrection = DeviceInfo.Platform == DevicePlatform.Android
                            && ToolbarItems.Any(i => i.Order == ToolbarItemOrder.Secondary) ? 10 : 0;

            // Half width because the button is round and the padding of the toolbar as well
            // So it looks like the padding is somewhat outside of the toolbar.
            bubbleMargin.Right = (textSizeCount - 0.5) * width + (textSizeCount - 1) * space + overflowCorrection;

            BubbleView.Margin = bubbleMargin;
        }
    }
}
