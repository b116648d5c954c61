using LandeRel.Resources;
using Xamarin.Forms;

namespace LandeRel.Common.Infrastructure
{
    /// <summary>
    /// Base of the view models shown as the content of a bottom navigation tab.
    /// </summary>
    public abstract class BaseTabContentViewModel : BaseViewModel
    {
        private bool mIsActive;
        private bool mHideNavigationShadow;
        private bool mHasSafeAreaInsetsTop;

        protected BaseTabContentViewModel(IApp app, IPageInteractionContext context) : base(app, context)
        {
            // After the tab's own refresh every binding reads again: the texts follow the new market's language.
            MessagingCenter.Subscribe<MarketChangedMessage>(this, nameof(MarketChangedMessage), message =>
            {
                OnMarketChanged(new MarketChangedEventArgs { OldMarketCode = message.OldMarketCode, NewMarketCode = message.NewMarketCode });
                RaisePropertyChanged(string.Empty);
            });
        }

        /// <summary>
        /// True while this is the selected tab; its content is only visible then.
        /// </summary>
        public bool IsActive
        {
            get => mIsActive;
            set => SetValue(ref mIsActive, value);
        }

        /// <summary>
        /// Whether the tab can be selected.
        /// </summary>
        public virtual bool IsEnabled => true;

        public bool HideNavigationShadow
        {
            get => mHideNavigationShadow;
            set => SetValue(ref mHideNavigationShadow, value);
        }

        public bool HasSafeAreaInsetsTop
        {
            get => mHasSafeAreaInsetsTop;
            set => SetValue(ref mHasSafeAreaInsetsTop, value);
        }

        /// <summary>
        /// The tab was selected or its page appeared.
        /// </summary>
        public override void OnContextActivated()
        {
            base.OnContextActivated();
            IsActive = true;
        }

        /// <summary>
        /// Another tab was selected or the page disappeared.
        /// </summary>
        public override void OnContextDeactivated()
        {
            base.OnContextDeactivated();
            IsActive = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                MessagingCenter.Unsubscribe<MarketChangedMessage>(this, nameof(MarketChangedMessage));
            }

            base.Dispose(disposing);
        }
    }
}
