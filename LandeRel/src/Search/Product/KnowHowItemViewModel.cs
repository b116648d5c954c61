/*
 * Base view model for know-how list items. It keeps the product name and binds ItemSelectedCommand
 * to the subclass's ItemSelected. IconName is routed through SetValue, and ProductName is
 * re-raised whenever availability changes.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using LandeRel.Resources;

namespace LandeRel.Search.Product
{
    public abstract class KnowHowItemViewModel : BaseAvailableViewModel
    {
        private string mIconName;

        public abstract bool IsDocumentItem { get; }

        protected KnowHowItemViewModel(IApp app, IPageInteractionContext context, string productName)
            : base(app, context)
        {
            ProductName = productName;
            // The command calls the subclass override, which reads fields set only after this
            // constructor finishes, so the command must not run during construction.
            ItemSelectedCommand = new CanNavigateAsyncCommand(this, ItemSelected);
            ShowDownloadIndicator = false;
        }

        public override string TutorialKnowHowItemTitle => Strings.TutorialProductPageKnowHowItemOtherMenuTitle;
        public override string TutorialKnowHowItemText => Strings.TutorialProductPageKnowHowItemOtherMenuDesc;

        public string ProductName { get; }
        public string StateImageSource => default;
        public ICommand ItemSelectedCommand { get; }

        public bool ShowDownloadIndicator { get; }
        
        public string IconName
        {
            get => mIconName;
            set => SetValue(ref mIconName, value, nameof(IconName));
        }

        public virtual bool IsTextSizeAdjustable => true;

        protected override void OnAvailabilityChanged(bool isAvailable)
        {
            base.OnAvailabilityChanged(isAvailable);
            // Bindings that depend on ProductName are refreshed alongside the availability change.
            RaisePropertyChanged(nameof(ProductName));
        }

        /// <summary>
        /// Subclasses return true once handled, or false after reporting failure through
        /// OnApiUnreachableAction.
        /// </summary>
        protected abstract Task<bool> ItemSelected();
    }
}
