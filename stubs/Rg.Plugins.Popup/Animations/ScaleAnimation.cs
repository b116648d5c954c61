// Stand-in for Rg.Plugins.Popup.Animations.ScaleAnimation and IPopupAnimation (Rg.Plugins.Popup): the popup animation InfoPage.xaml sets.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Interfaces.Animations
{
    /// <summary>
    /// An animation PopupNavigation runs on a popup's content when it is shown and removed.
    /// </summary>
    public interface IPopupAnimation
    {
        /// <summary>Before the popup is added: hides it.</summary>
        void Preparing(View content, PopupPage page);

        /// <summary>After the popup is removed: restores what the animation changed.</summary>
        void Disposing(View content, PopupPage page);

        /// <summary>Animates the popup in and makes it visible.</summary>
        Task Appearing(View content, PopupPage page);

        /// <summary>Animates the popup out.</summary>
        Task Disappearing(View content, PopupPage page);
    }
}

namespace Rg.Plugins.Popup.Enums
{
    /// <summary>Where a popup's content moves in from or out to.</summary>
    public enum MoveAnimationOptions
    {
        /// <summary>Stays in place.</summary>
        Center,
        /// <summary>From or to the left edge.</summary>
        Left,
        /// <summary>From or to the right edge.</summary>
        Right,
        /// <summary>From or to the top edge.</summary>
        Top,
        /// <summary>From or to the bottom edge.</summary>
        Bottom
    }
}

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>
    /// Scales the content from <see cref="ScaleIn"/> to its size (and back to <see cref="ScaleOut"/>), moving it from/to
    /// <see cref="PositionIn"/>/<see cref="PositionOut"/>, and fades the whole page (or only the content without background animation).
    /// </summary>
    public class ScaleAnimation : IPopupAnimation
    {
        #region Fields

        private double mDefaultScale = 1;
        private double mDefaultOpacity = 1;
        private double mDefaultTranslationX;
        private double mDefaultTranslationY;

        #endregion

        #region Properties

        /// <summary>Length of the entry animation in milliseconds.</summary>
        public uint DurationIn { get; set; } = 200;
        /// <summary>Length of the exit animation in milliseconds.</summary>
        public uint DurationOut { get; set; } = 200;
        /// <summary>Easing of the entry animation.</summary>
        public Easing EasingIn { get; set; } = Easing.SinOut;
        /// <summary>Easing of the exit animation.</summary>
        public Easing EasingOut { get; set; } = Easing.SinIn;
        /// <summary>Scale the content starts from.</summary>
        public double ScaleIn { get; set; } = 0.8;
        /// <summary>Scale the content ends at.</summary>
        public double ScaleOut { get; set; } = 0.8;
        /// <summary>Where the content moves in from.</summary>
        public MoveAnimationOptions PositionIn { get; set; }
        /// <summary>Where the content moves out to.</summary>
        public MoveAnimationOptions PositionOut { get; set; }
        /// <summary>Whether the whole page (background included) fades, rather than the content only.</summary>
        public bool HasBackgroundAnimation { get; set; } = true;

        #endregion

        #region IPopupAnimation

        /// <inheritdoc />
        public void Preparing(View content, PopupPage page)
        {
            page.IsVisible = false;
            mDefaultOpacity = HasBackgroundAnimation ? page.Opacity : content?.Opacity ?? 1;
            if (HasBackgroundAnimation)
                page.Opacity = 0;
            if (content == null)
                return;
            SaveDefaults(content);
            if (!HasBackgroundAnimation)
                content.Opacity = 0;
        }

        /// <inheritdoc />
        public void Disposing(View content, PopupPage page)
        {
            page.IsVisible = true;
            if (HasBackgroundAnimation)
                page.Opacity = mDefaultOpacity;
            if (content == null)
                return;
            content.Scale = mDefaultScale;
            content.TranslationX = mDefaultTranslationX;
            content.TranslationY = mDefaultTranslationY;
            if (!HasBackgroundAnimation)
                content.Opacity = mDefaultOpacity;
        }

        /// <inheritdoc />
        public Task Appearing(View content, PopupPage page)
        {
            var tasks = new List<Task> { HasBackgroundAnimation ? page.FadeTo(mDefaultOpacity, DurationIn, EasingIn) : content?.FadeTo(mDefaultOpacity, DurationIn, EasingIn) ?? Task.CompletedTask };
            if (content != null)
            {
                var (x, y) = Offset(PositionIn, content, page, ScaleIn);
                content.TranslationX = mDefaultTranslationX + x;
                content.TranslationY = mDefaultTranslationY + y;
                content.Scale = ScaleIn;
                tasks.Add(content.ScaleTo(mDefaultScale, DurationIn, EasingIn));
                tasks.Add(content.TranslateTo(mDefaultTranslationX, mDefaultTranslationY, DurationIn, EasingIn));
            }
            // Shown once queued work has run, as on the phone, so IsVisible changes after the page has appeared.
            Device.BeginInvokeOnMainThread(() => page.IsVisible = true);
            return Task.WhenAll(tasks);
        }

        /// <inheritdoc />
        public Task Disappearing(View content, PopupPage page)
        {
            var tasks = new List<Task> { HasBackgroundAnimation ? page.FadeTo(0, DurationOut, EasingOut) : content?.FadeTo(0, DurationOut, EasingOut) ?? Task.CompletedTask };
            if (content != null)
            {
                SaveDefaults(content);
                var (x, y) = Offset(PositionOut, content, page, ScaleOut);
                tasks.Add(content.ScaleTo(ScaleOut, DurationOut, EasingOut));
                tasks.Add(content.TranslateTo(mDefaultTranslationX + x, mDefaultTranslationY + y, DurationOut, EasingOut));
            }
            return Task.WhenAll(tasks);
        }

        #endregion

        #region Helpers

        private void SaveDefaults(View content)
        {
            mDefaultScale = content.Scale;
            mDefaultTranslationX = content.TranslationX;
            mDefaultTranslationY = content.TranslationY;
        }

        // Half of content plus page, so the content starts or ends just outside the page on that side.
        private static (double X, double Y) Offset(MoveAnimationOptions position, View content, Page page, double scale)
        {
            var left = (int)(content.Width + page.Width) / 2 * scale;
            var top = (int)(content.Height + page.Height) / 2 * scale;
            switch (position)
            {
                case MoveAnimationOptions.Left: return (-left, 0);
                case MoveAnimationOptions.Right: return (left, 0);
                case MoveAnimationOptions.Top: return (0, -top);
                case MoveAnimationOptions.Bottom: return (0, top);
                default: return (0, 0);
            }
        }

        #endregion
    }
}
