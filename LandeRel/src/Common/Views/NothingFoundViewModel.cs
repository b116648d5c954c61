/*
 * View model for the nothing-found page. It supplies localized captions and three commands. Each
 * command calls Close on this view model and then runs a callback supplied by the caller, so the
 * next step comes from whoever opens the page.
 */
using System;
using System.Windows.Input;

using LandeRel.Common.Infrastructure;
using LandeRel.Resources;

namespace LandeRel.Common.Views
{
    public sealed class NothingFoundViewModel : BaseViewModel
    {
        public NothingFoundViewModel(
            IApp app,
            IPageInteractionContext context,
            Action barcodeScanAction,
            Action openProductFinderAction,
            Action browseCatalogAction) : base(app, context)
        {
            // Each command calls Close before its callback, so the callback runs after this page
            // has been asked to close.
            BarcodeScanCommand = new CanNavigateCommand(this, () =>
            {
                Close();
                barcodeScanAction();
            });

            // This command runs openProductFinderAction, not a barcode action.
            CameraScanCommand = new CanNavigateCommand(this, () =>
            {
                Close();
                openProductFinderAction();
            });

            BrowseCatalogCommand = new CanNavigateCommand(this, () =>
            {
                Close();
                browseCatalogAction();
            });
        }

        public ICommand BarcodeScanCommand { get; }

        public ICommand CameraScanCommand { get; }

        public ICommand BrowseCatalogCommand { get; }

        public string NotFoundTitle => Strings.SearchTabBarcodeNotFound;

        /// <summary>
        /// The subtitle is always the empty string.
        /// </summary>
        public string NotFoundSubtitle => string.Empty;

        public string TryOptionsText => Strings.SearchTabTryOptions;

        public string BarcodeScannerText => Strings.SearchTabBarcodeScanner;

        public string ProductIdentifierText => Strings.SearchTabProductIdentifier;

        public string BrowseCatalogText => Strings.CategoriesBrowseCatalog;
    }
}
