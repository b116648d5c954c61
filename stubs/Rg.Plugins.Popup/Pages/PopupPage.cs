// Stand-in for Rg.Plugins.Popup.Pages.PopupPage (Rg.Plugins.Popup): a ContentPage shown above the app by PopupNavigation.
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A page that PopupNavigation lays over the current page (which keeps its appeared state), with an entry and exit animation.
    /// </summary>
    public class PopupPage : ContentPage
    {
        #region Bindable Properties

        /// <summary>Bindable property of <see cref="IsAnimationEnabled"/>.</summary>
        public static readonly BindableProperty IsAnimationEnabledProperty = BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(PopupPage), true);
        /// <summary>Bindable property of <see cref="HasSystemPadding"/>.</summary>
        public static readonly BindableProperty HasSystemPaddingProperty = BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);
        /// <summary>Bindable property of <see cref="Animation"/>.</summary>
        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage), null, defaultValueCreator: b => new ScaleAnimation());
        /// <summary>Bindable property of <see cref="CloseWhenBackgroundIsClicked"/>.</summary>
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty = BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the popup with a half-transparent black background.
        /// </summary>
        public PopupPage()
        {
            BackgroundColor = Color.FromHex("#80000000");
        }

        #endregion

        #region Properties

        /// <summary>Whether <see cref="Animation"/> runs when the popup is shown and removed.</summary>
        public bool IsAnimationEnabled { get => (bool)GetValue(IsAnimationEnabledProperty); set => SetValue(IsAnimationEnabledProperty, value); }

        /// <summary>Whether the content keeps clear of the system bars (none on this platform, so no padding results).</summary>
        public bool HasSystemPadding { get => (bool)GetValue(HasSystemPaddingProperty); set => SetValue(HasSystemPaddingProperty, value); }

        /// <summary>The entry and exit animation (a ScaleAnimation unless set).</summary>
        public IPopupAnimation Animation { get => (IPopupAnimation)GetValue(AnimationProperty); set => SetValue(AnimationProperty, value); }

        /// <summary>Whether a tap on the background outside the content removes the popup.</summary>
        public bool CloseWhenBackgroundIsClicked { get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty); set => SetValue(CloseWhenBackgroundIsClickedProperty, value); }

        internal Task AppearingTransactionTask { get; set; }

        internal Task DisappearingTransactionTask { get; set; }

        #endregion

        #region Events

        /// <summary>Raised when the background outside the content is tapped.</summary>
        public event EventHandler BackgroundClicked;

        #endregion

        #region Methods

        /// <summary>
        /// Back is not consumed by default, so Popup.SendBackPressed removes the popup.
        /// </summary>
        protected override bool OnBackButtonPressed() => false;

        /// <summary>
        /// Decides whether a background tap removes the popup.
        /// </summary>
        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        /// <summary>
        /// The renderer's hook (here: the host's) for a tap on the background outside the content.
        /// </summary>
        public async void SendBackgroundClick()
        {
            BackgroundClicked?.Invoke(this, EventArgs.Empty);
            if (OnBackgroundClicked())
                await PopupNavigation.Instance.RemovePageAsync(this);
        }

        internal void PreparingAnimation()
        {
            if (IsAnimationEnabled)
                Animation?.Preparing(Content, this);
        }

        internal void DisposingAnimation()
        {
            if (IsAnimationEnabled)
                Animation?.Disposing(Content, this);
        }

        internal Task AppearingAnimation() => IsAnimationEnabled && Animation != null ? Animation.Appearing(Content, this) : Task.CompletedTask;

        internal Task DisappearingAnimation() => IsAnimationEnabled && Animation != null ? Animation.Disappearing(Content, this) : Task.CompletedTask;

        #endregion
    }
}
