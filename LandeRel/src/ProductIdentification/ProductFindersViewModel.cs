/*
 * Lists the product finders for the current market as chooser items and lets the user open either
 * a finder-type page or image recognition. A failed fetch sets HasError, empties the list and
 * offers a retry. Clearing HasError fetches again synchronously from the product identification
 * service. A tutorial is shown only while the page is active and error-free.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Services;
using LandeRel.Resources;
using LandeRel.Tutorial;
using Xamarin.Forms;

namespace LandeRel.ProductIdentification
{
    /// <summary>
    /// Entry chooser listing the product finders for the current market. It reloads its data
    /// whenever the error state clears.
    /// </summary>
    public class ProductFindersViewModel : ChooserViewModel, INavigationAwareContext
    {
        /// <summary>
        /// The first result is supplied by the caller, so this constructor does not query the
        /// service.
        /// </summary>
        public ProductFindersViewModel(IApp app, IPageInteractionContext context, ProductFindersResult productFindersResult) : base(app, context)
        {
            UpdateViewModel(productFindersResult);
        }

        /// <summary>
        /// True between OnContextActivated and OnContextDeactivated; used to suppress the tutorial
        /// while the page is not shown.
        /// </summary>
        bool IsActive { get; set; }

        internal override TutorialType TutorialType => TutorialType.ProductFindersPage;

        public ICommand RetryCommand => new CanNavigateCommand(this, () => HasError = false);

        public override ICommand ContinueCommand => new AsyncLoadingCommand(async () =>
        {
            // Image recognition opens only when the selected finder both supports it and is opted
            // into it; otherwise a finder-type page is opened.
            if (SelectedChooserItemViewModel.OpenImageRecognition &&
                         SelectedChooserItemViewModel.HasImageRecognition)
            {
                await OpenImageRecognitionAsync(HeaderTitle);
            }
            else
            {
                // The chooser item's ImageSource is passed twice, once in each image-path position
                // of the factory call.
                var viewModel = ProductFinderTypeViewModel.CreateProductFinderTypeViewModel(App, Context, HeaderTitle, SelectedChooserItemViewModel.Type, SelectedChooserItemViewModel.ImageSource, SelectedChooserItemViewModel.ImageSource, SelectedChooserItemViewModel.Name);

                await NavigateToPageAsync(CreateFinderPage(viewModel), true);
            }
        });

        public void OnContextActivated()
        {
            // The flag is set before CheckTutorial, which returns early while it is false.
            IsActive = true;
            CheckTutorial();
        }

        public void OnContextDeactivated()
        {
            // The tutorial is cancelled before the flag is cleared, so a pending check cannot
            // treat the page as active.
            CancelTutorial();
            IsActive = false;
        }

        protected virtual Page CreateFinderPage(ProductFinderTypeViewModel viewModel)
        {
            return new FinderPage { BindingContext = viewModel };
        }

        protected override void OnHasErrorChanged(bool value)
        {
            base.OnHasErrorChanged(value);
            // Only a cleared error (retry, or back online) triggers another fetch; an error set
            // during a load must not start a fetch inside that load.
            if (!value)
            {
                UpdateViewModel();
            }
        }

        void UpdateViewModel()
        {
            var productIdentificationService = App.Services.GetService<IProductIdentificationService>();
            // The fetch is synchronous and always uses the market code current at the time of the
            // call.
            var productFindersResult = productIdentificationService.GetProductfinders(MarketManager.CurrentMarketCode);
            UpdateViewModel(productFindersResult);
        }

        void UpdateViewModel(ProductFindersResult productFindersResult)
        {
            ChooserItemViewModels = GetProductFinderViewModels(productFindersResult);
            // Preselects the first finder; with an empty list, for example after an error, the
            // selection becomes null.
            SelectedChooserItemViewModel = ChooserItemViewModels.FirstOrDefault();
        }

        List<ChooserItemViewModel> GetProductFinderViewModels(ProductFindersResult productFindersResult)
        {
            // On error, the finder list is replaced by an empty one, and a popover offers
            // RetryCommand, which clears the error and so refetches for the current market.
            if (!string.IsNullOrEmpty(productFindersResult.Error))
            {
                HasError = true;
                CreateErrorPopover(productFindersResult.Error, RetryCommand);

                return new List<ChooserItemViewModel>();
            }

            // Header and subtitle update only on success, so an error keeps the previous texts.
            HeaderTitle = productFindersResult.Data.Title;
            SubTitle = productFindersResult.Data.SubTitle;

            var finders = new List<ChooserItemViewModel>();
            foreach (var productFinder in productFindersResult.Data.Productfinders)
            {
                var viewModel = new ChooserItemViewModel(App, Context, productFinder.Type, productFinder.BaseImagePath)
                {
                    Name = productFinder.Title,
                    Description = productFinder.SubTitle,
                    SecondDescription = string.Format("({0})", productFinder.ItemCount),
                    ImageSource = productFinder.ImagePath,
                    HasImageRecognition = productFinder.Type.Equals("cisterns", System.StringComparison.InvariantCultureIgnoreCase),
                    TapGestureCommand = new Command<ChooserItemViewModel>(selectedViewModel =>
                    {
                        SelectedChooserItemViewModel = selectedViewModel;
                    })
                };
                finders.Add(viewModel);
            }
            return finders;
        }

        void CheckTutorial()
        {
            // The tutorial is skipped while the page is inactive or showing an error.
            if (!IsActive || HasError) return;

            // Showing is posted to the main thread, so it runs after the current activation work
            // has finished.
            Device.BeginInvokeOnMainThread(ShowTutorial);
        }

        void ShowTutorial()
        {
            ShowTutorial(TutorialType.ProductFindersPage);
        }
    }
}
