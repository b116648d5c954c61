/*
 * Drives one step of a product finder: a carousel of item view models with a current position, an
 * optional list of selectable property view models, and a continue command that builds the next
 * step. The concrete step decides, through GetCurrentItemViewModel, which item counts as current.
 * CreateProductFinderStepViewModel reads that item's ProductFinderDataItem and picks the next
 * step's view model from its ChildrenType. ContinueCommand then either opens a spare part directly
 * or navigates to a page built by CreateView. Setting ItemViewModels resets the position to 0,
 * which re-marks the selected item and recomputes whether the continue button is hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.SparePartsApi;
using LandeRel.Common.Services;
using LandeRel.Common.Views;
using LandeRel.Resources;
using Xamarin.Forms;

namespace LandeRel.ProductIdentification
{
    public abstract class ProductFinderStepViewModel : BaseProductFinderViewModel
    {
        readonly string mBaseImagePath;

        /// <summary>
        /// Carousel index into mItemViewModels; it is reset to 0 whenever the item list is
        /// replaced.
        /// </summary>
        int mCurrentPosition;
        List<ItemViewModel> mItemViewModels;

        List<PropertyViewModel> mPropertyViewModels;

        PropertyViewModel mSelectedPropertyViewModel;

        readonly string mFinderTypeName;

        readonly string mFinderImageName;
        /// <summary>
        /// Set from the selected item: true when that item carries its own ContinueButtonText.
        /// </summary>
        bool mHideContinueButton;

        /// <summary>
        /// Chains to the other constructor and only adds the title, so both paths store the same
        /// finder type, image name and base image path.
        /// </summary>
        protected ProductFinderStepViewModel(IApp app, IPageInteractionContext context, string finderTitle, string finderTypeName, string finderImageName, string baseImagePath)
            : this(app, context, finderTypeName, finderImageName, baseImagePath)
        {
            Title = finderTitle;
        }

        protected ProductFinderStepViewModel(IApp app, IPageInteractionContext context, string finderTypeName, string finderImageName, string baseImagePath)
            : base(app, context)
        {
            mBaseImagePath = baseImagePath;
            mFinderImageName = finderImageName;
            mFinderTypeName = finderTypeName;
        }

        public ProductFinderDataItem ProductFinderDataItem { get; set; }

        protected string FinderTypeName => mFinderTypeName;

        protected virtual string FinderImageName => mFinderImageName;


        protected string BaseImagePath => mBaseImagePath;


        public int CurrentPosition
        {
            get => mCurrentPosition;
            // The loop runs even when SetValue sees an unchanged value, so reassigning the same
            // position still refreshes IsSelected and HideContinueButton.
            set
            {
                SetValue(ref mCurrentPosition, value, nameof(CurrentPosition));

                foreach (var itemViewModel in ItemViewModels)
                {
                    // Exactly the items equal to the current item view model are marked selected;
                    // when the current item is not in the list, for example a selected property,
                    // none are.
                    itemViewModel.IsSelected = itemViewModel == GetCurrentItemViewModel();
                    if (itemViewModel.IsSelected)
                    {
                        // Only the selected item updates the flag, so an empty list leaves the
                        // previous HideContinueButton value in place.
                        HideContinueButton = itemViewModel.ContinueButtonText != null;
                    }
                }

                // SelectedItemViewModel and ShowSelectedItemViewModel are computed, so they have no
                // backing field of their own and must be raised by hand whenever the position
                // changes.
                RaisePropertyChanged(nameof(SelectedItemViewModel));
                RaisePropertyChanged(nameof(ShowSelectedItemViewModel));
            }
        }

        /// <summary>
        /// False when the current item is not an ItemViewModel (for example a PropertyViewModel) or
        /// has no name.
        /// </summary>
        public bool ShowSelectedItemViewModel => !string.IsNullOrEmpty((SelectedItemViewModel as ItemViewModel)?.Name);

        public DataItemViewModel SelectedItemViewModel => GetCurrentItemViewModel();

        public bool ShowCarouselIndicator => ItemViewModels.Count > 1;

        public List<ItemViewModel> ItemViewModels
        {
            get => mItemViewModels;
            set
            {
                // The value must not be null, because the CurrentPosition assignment below
                // iterates it.
                SetValue(ref mItemViewModels, value, nameof(ItemViewModels));
                CurrentPosition = 0;
                RaisePropertyChanged(nameof(ShowCarouselIndicator));
                RaisePropertyChanged(nameof(ShowSelectedItemViewModel));
            }
        }


        public PropertyViewModel SelectedPropertyViewModel
        {
            get => mSelectedPropertyViewModel;
            set
            {
                // Selection flags are updated before the backing field, so bound views already see
                // the new IsSelected states when SelectedPropertyViewModel changes.
                foreach (var propertyViewModel in PropertyViewModels)
                {
                    propertyViewModel.IsSelected = propertyViewModel == value;
                }

                SetValue(ref mSelectedPropertyViewModel, value, nameof(SelectedPropertyViewModel));
            }
        }


        public List<PropertyViewModel> PropertyViewModels
        {
            get => mPropertyViewModels;
            set => SetValue(ref mPropertyViewModels, value, nameof(PropertyViewModels));
        }

        /// <summary>
        /// Requires PropertyViewModels to be set; subclasses assign it in their constructors.
        /// </summary>
        public bool HasProperties => PropertyViewModels.Any();

        /// <summary>
        /// The shared continue button appears only for steps without properties whose selected item
        /// has no ContinueButtonText of its own.
        /// </summary>
        public bool ShowContinueButton => !HasProperties && !mHideContinueButton;

        public bool HideContinueButton
        {
            get => mHideContinueButton;
            set
            {
                SetValue(ref mHideContinueButton, value, nameof(HideContinueButton));
                RaisePropertyChanged(nameof(ShowContinueButton));
            }
        }

        /// <summary>
        /// With properties, the gallery shows every carousel image; without them, only the selected
        /// item's image. Example: three items at position 2 with properties gives three images
        /// opening at index 2 (see OpenGalleryCommand); without properties it gives one image
        /// opening at 0.
        /// </summary>
        protected virtual List<string> GalleryImages =>
            (HasProperties ? ItemViewModels.AsEnumerable() : ItemViewModels.Where(itemViewModel => itemViewModel.IsSelected)).Select(itemViewModel => itemViewModel.ImageSource).ToList();

        protected virtual bool CanOpenOpenGallery => CanNavigate;

        /// <summary>
        /// A new command is built on every read, and its can-execute check goes through the virtual
        /// CanOpenOpenGallery.
        /// </summary>
        public ICommand OpenGalleryCommand => new CanNavigateAsyncCommand(this, async () => await NavigateToModalPageAsync(new FullscreenGalleryPage(GalleryImages, HasProperties ? CurrentPosition : 0)), () => CanOpenOpenGallery);

        /// <summary>
        /// The next step is built from the current item first; a spare part result short-circuits
        /// into AsyncOpenItem instead of page navigation.
        /// </summary>
        public override ICommand ContinueCommand => new AsyncLoadingCommand(async () =>
        {
            var productFinderStepViewModel = CreateProductFinderStepViewModel();
            var productFinderSparePartViewModel = productFinderStepViewModel as ProductFinderSparePartViewModel;
            if (productFinderSparePartViewModel != null)
            {
                await AsyncOpenItem(productFinderSparePartViewModel);
                return;
            }

            if (productFinderStepViewModel is ProductFinderProtectionPlateViewModel)
            {
                var currentDataItemViewModel = GetCurrentItemViewModel() as PredictionItemViewModel;
                if (currentDataItemViewModel != null)
                {
                    // The prediction upload for a protection-plate step runs on a background task
                    // that is not awaited, so navigation goes ahead without waiting for it.
                    Task.Run(() => App.Services.GetService<IImageRecognitionService>().UploadPrediction(MarketManager.CurrentMarketCode, currentDataItemViewModel.PredictionDto));
                }
            }

            await NavigateToPageAsync(CreateView(productFinderStepViewModel), true);
        });

        /// <summary>
        /// Chooser view models get a ChooserPage; every other view model gets a FinderPage.
        /// </summary>
        protected virtual BaseContentPage CreateView(BaseViewModel viewModel) => viewModel switch
        {
            ChooserViewModel _ => new ChooserPage
            {
                BindingContext = viewModel
            },
            _ => new FinderPage
            {
                BindingContext = viewModel
            }
        };

        /// <summary>
        /// Matches the current item's ChildrenType case-insensitively against the known step types.
        /// Each result receives the current title, the first child's title as subtitle, and the
        /// current item's image and text as the previous-step context.
        /// </summary>
        BaseViewModel CreateProductFinderStepViewModel()
        {
            // Throws if no current item is available, because its ProductFinderDataItem is read
            // without a null check.
            var currentDataItemViewModel = GetCurrentItemViewModel();
            var dataItem = currentDataItemViewModel.ProductFinderDataItem;
            var childrenType = dataItem.ChildrenType;
            var title = Title;


            if (ProductFinderSettings.ChildrenTypePaNumber.Equals(childrenType, StringComparison.InvariantCultureIgnoreCase))
            {
                return new ProductFinderPaNumberViewModel(App, Context, dataItem, mFinderTypeName, FinderImageName, mBaseImagePath) { Title = title, SubTitle = dataItem.Children.FirstOrDefault()?.Title, PreviousImageSource = GetItemImageSource(), PreviousStepText = GetPreviousStepText() };
            }


            if (ProductFinderSettings.ChildrenTypeProtectionPlate.Equals(childrenType, StringComparison.InvariantCultureIgnoreCase))
            {
                return new ProductFinderProtectionPlateViewModel(App, Context, dataItem, mFinderTypeName, FinderImageName, mBaseImagePath) { Title = title, SubTitle = dataItem.Children.FirstOrDefault()?.Title, PreviousImageSource = GetItemImageSource(), PreviousStepText = GetPreviousStepText() };
            }

            if (ProductFinderSettings.ChildrenTypeSiphonBell.Equals(childrenType, StringComparison.InvariantCultureIgnoreCase))
            {
                return new ProductFinderSiphonBellViewModel(App, Context, dataItem, mFinderTypeName, FinderImageName, mBaseImagePath) { Title = title, SubTitle = dataItem.Children.FirstOrDefault()?.Title, PreviousImageSource = GetItemImageSource(), PreviousStepText = GetPreviousStepText() };
            }

            if (ProductFinderSettings.ChildrenTypeRetrofitSet.Equals(childrenType, StringComparison.InvariantCultureIgnoreCase))
            {
                return new ProductFinderRetrofitSetViewModel(App, Context, dataItem, mBaseImagePath) { Title = title, SubTitle = dataItem.Children.FirstOrDefault()?.Title, PreviousImageSource = GetItemImageSource(), PreviousStepText = GetPreviousStepText() };
            }

            if (ProductFinderSettings.ChildrenTypeAgeGroup.Equals(childrenType, StringComparison.InvariantCultureIgnoreCase))
            {
                return new ProductFinderAgeGroupViewModel(App, Context, dataItem, mFinderTypeName, FinderImageName, mBaseImagePath) { Title = title, SubTitle = dataItem.Children.FirstOrDefault()?.Title, PreviousImageSource = GetItemImageSource(), PreviousStepText = GetPreviousStepText() };
            }

            if (ProductFinderSettings.ChildrenTypeToiletTank.Equals(childrenType, StringComparison.InvariantCultureIgnoreCase))
            {
                return new ProductFinderToiletTankViewModel(App, Context, dataItem, mFinderTypeName, FinderImageName, mBaseImagePath) { Title = title, SubTitle = dataItem.Children.FirstOrDefault()?.Title, PreviousImageSource = GetItemImageSource(), PreviousStepText = GetPreviousStepText() };
            }

            if (ProductFinderSettings.ChildrenTypeImbue.Equals(childrenType, StringComparison.InvariantCultureIgnoreCase))
            {
                return new ProductFinderImbueViewModel(App, Context, dataItem, mFinderTypeName, FinderImageName, mBaseImagePath) { SubTitle = dataItem.Children.FirstOrDefault()?.Title, PreviousImageSource = GetItemImageSource(), PreviousStepText = GetPreviousStepText() };
            }

            if (ProductFinderSettings.ChildrenTypeInnerLife.Equals(childrenType, StringComparison.InvariantCultureIgnoreCase))
            {
                return new ProductFinderInnerLifeViewModel(App, Context, dataItem, mFinderTypeName, FinderImageName, mBaseImagePath) { Title = title, SubTitle = dataItem.Children.FirstOrDefault()?.Title, PreviousImageSource = GetItemImageSource(), PreviousStepText = GetPreviousStepText() };
            }

            // A link child for a finder type other than cisterns or urinals leaves the switch and
            // falls through to the finder-type comparison below.
            if (ProductFinderSettings.ChildrenTypeLink.Equals(childrenType, StringComparison.InvariantCultureIgnoreCase))
            {
                switch (mFinderTypeName)
                {
                    case "cisterns":
                        // Cisterns go straight to the spare part of the first child; First throws
                        // when there are no children.
                        return CreateSingleItemViewModel(dataItem.Children.First());
                    case "urinals":
                        var single = dataItem.Children.First();
                        // A urinal with exactly one child skips the chooser and goes straight to
                        // that child's spare part.
                        if (single.Children.Count == 1)
                        {
                            return CreateSingleItemViewModel(single.Children.First());
                        }

                        // A urinal with zero or several grandchildren gets a chooser whose
                        // subtitle is the single child's title.
                        return new ProductFinderUrinalChooserViewModel(App, Context, FinderImageName, dataItem, mBaseImagePath)
                        {
                            Title = title,
                            SubTitle = single.Title,
                            PreviousImageSource = GetItemImageSource(),
                            PreviousStepText = GetPreviousStepText(),
                        };
                }
            }

            // A ChildrenType equal to this finder's own type name returns to the finder-type
            // level.
            if (mFinderTypeName.Equals(childrenType, StringComparison.InvariantCultureIgnoreCase))
            {
                return CreateProductFinderTypeViewModel(mFinderTypeName, mBaseImagePath);

            }

            // Any other ChildrenType stops the step with an exception rather than returning a
            // default page.
            throw new ArgumentOutOfRangeException("ChildrenType", childrenType, "is not valid");

            // The spare part id is the "dataItem" entry of the child's Data dictionary.
            ProductFinderSparePartViewModel CreateSingleItemViewModel(ProductFinderDataItem productFinderDataItem)
            {
                var sparePartId = GetValue(productFinderDataItem.Data, "dataItem");
                return new ProductFinderSparePartViewModel(App, Context, sparePartId, mBaseImagePath);
            }

            // Description wins over Name when it is non-empty; for example, Description "" and
            // Name "X" yield "X".
            string GetPreviousStepText()
            {
                switch (currentDataItemViewModel)
                {
                    case ItemViewModel itemViewModel:
                        if (!string.IsNullOrEmpty(itemViewModel.Description))
                        {
                            return itemViewModel.Description;
                        }

                        return itemViewModel.Name;
                    case PropertyViewModel propertyViewModel:
                        return propertyViewModel.DisplayText;
                    default:
                        return string.Empty;
                }
            }

            // Property-driven steps have no image of their own, so they borrow the first carousel
            // image, or null when the carousel is empty.
            string GetItemImageSource()
            {
                switch (currentDataItemViewModel)
                {
                    case ItemViewModel itemViewModel:
                        return itemViewModel.ImageSource;
                    case PropertyViewModel _:
                        return ItemViewModels.FirstOrDefault()?.ImageSource;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Builds the finder-type view model from HeaderTitle and this instance's stored type name
        /// and base path.
        /// </summary>
        protected virtual ProductFinderTypeViewModel CreateProductFinderTypeViewModel(string finderTypeName, string baseImagePath) => ProductFinderTypeViewModel.CreateProductFinderTypeViewModel(App, Context, HeaderTitle, mFinderTypeName, null, mBaseImagePath, string.Empty);

        /// <summary>
        /// Implemented by each concrete step, for example as the carousel item at CurrentPosition
        /// or as the selected property.
        /// </summary>
        protected abstract DataItemViewModel GetCurrentItemViewModel();

        /// <summary>
        /// These helpers bind the shared image lookups to this step's base image path and to the
        /// "image" data key.
        /// </summary>
        protected IList<string> GetImages(Dictionary<string, object> data) => GetImages(data, mBaseImagePath);

        protected string GetImageSource(Dictionary<string, object> data) => GetImageSource(data, "image", mBaseImagePath);

        protected static string GetImageSourceFromImageDataKey(Dictionary<string, object> data, string imagePath) => GetImageSource(data, "image", imagePath);
    }
}
