/*
 * Builds the product finder step that lists the child items of one finder type, either as a plain
 * overview or from an image recognition prediction. The static factories load the market's finder
 * data through IProductIdentificationService, plus the image recognition mappings when a
 * prediction is given. They turn each child into an item view model and hand the list to the
 * private constructor. In prediction mode only children matched by a predicted model are kept,
 * ordered by confidence and followed by a manual-identification item, while show-all mode keeps
 * every child. CurrentPosition picks the item that feeds the gallery, the finder image name and
 * the current item, and SelectedImage moves it by image name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LandeRel.Calculators;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.ImageRecognitionApi;
using LandeRel.Common.Models.SparePartsApi;
using LandeRel.Common.Services;
using LandeRel.Resources;
using Xamarin.Forms;

namespace LandeRel.ProductIdentification
{
    public class ProductFinderTypeViewModel : ProductFinderStepViewModel
    {
        /// <summary>
        /// Plain overview: one ItemViewModel per child in the service's order with no prediction
        /// attached, so the step's PredictionDto stays null. SubTitle is the first child's title,
        /// or null when there are no children.
        /// </summary>
        internal static ProductFinderTypeViewModel CreateProductFinderTypeViewModel(IApp app, IPageInteractionContext context, string finderTitle, string finderTypeName, string mainImage, string previousImageSource, string previousStepText)
        {
            var productFinderDataItemsResult = app.Services.GetService<IProductIdentificationService>().GetData(MarketManager.CurrentMarketCode, finderTypeName);
            var baseImagePath = productFinderDataItemsResult.Data.BaseImagePath;
            var itemViewModels = new List<ItemViewModel>();

            foreach (var productFinderDataItem in productFinderDataItemsResult.Data.Children)
            {
                var imageSource = GetImageSourceFromImageDataKey(productFinderDataItem.Data, baseImagePath);
                var itemViewModel = CreateItemViewModel(app, context, productFinderDataItem, imageSource, baseImagePath);
                itemViewModels.Add(itemViewModel);
            }

            return new ProductFinderTypeViewModel(app, context, finderTitle, mainImage, productFinderDataItemsResult.Data.BaseImagePath, finderTypeName, itemViewModels, null)
            {
                Title = productFinderDataItemsResult.Data.MainTitle,
                SubTitle = productFinderDataItemsResult.Data.Children.FirstOrDefault()?.Title,
                PreviousImageSource = previousImageSource,
                PreviousStepText = previousStepText,
            };
        }

        /// <summary>
        /// With showAll false, a child is listed only when some predicted model maps to its image
        /// file. With showAll true, every child is listed and each gets a cloned prediction whose
        /// ExpectedModel is the child's mapping key.
        /// </summary>
        internal static ProductFinderTypeViewModel CreateProductFinderTypeViewModel(IApp app, IPageInteractionContext context, string finderTitle, string finderTypeName, string mainImage, ImageSource previousImageSource, string previousStepText, PredictionDto predictionDto, bool showAll = false)
        {
            var productIdentificationService = app.Services.GetService<IProductIdentificationService>();
            var productFinderDataItemsResult = productIdentificationService.GetData(MarketManager.CurrentMarketCode, finderTypeName);
            // The mappings are keyed by model key, each key holding the image file names that
            // belong to it, and both local functions below search them.
            var imageRecognitionMappingsResult = productIdentificationService.GetImageRecognitionMappings(MarketManager.CurrentMarketCode, finderTypeName);

            // Reverse lookup from an image to its model key: the first key whose file names
            // contain this file name, compared case-insensitively, or else the file name without
            // extension. For example, with K1 mapped to Abc.png, img/abc.png gives K1, while
            // img/xyz.png with no mapping gives xyz.
            string GetImageRecognitionMappingKey(string imageSource)
            {
                var fileName = Path.GetFileName(imageSource);

                var mappingKey = imageRecognitionMappingsResult.Data
                    .SelectMany(imageRecognitionMapping => imageRecognitionMapping.Value, (imageRecognitionMapping, mapping) => new { imageRecognitionMapping, mapping })
                    .Where(entry => entry.mapping.Equals(fileName, StringComparison.InvariantCultureIgnoreCase))
                    .Select(entry => entry.imageRecognitionMapping.Key)
                    .FirstOrDefault();

                if (mappingKey != null)
                {
                    return mappingKey;
                }

                return Path.GetFileNameWithoutExtension(fileName);
            }

            // Walks the predicted models in their given order and returns the first whose key has
            // mappings listing this image's file name; null means no prediction covers this child.
            // The name is matched with the mapping collection's own Contains, not the
            // case-insensitive comparison used above.
            KeyValuePair<string, double>? GetPredictedModel(string imageSource)
            {
                var fileName = Path.GetFileName(imageSource);

                foreach (var predictedModel in predictionDto.PredictedModels)
                {
                    if (imageRecognitionMappingsResult.Data.TryGetValue(predictedModel.Key, out var mappings))
                    {
                        if (mappings.Contains(fileName))
                        {
                            return predictedModel;
                        }
                    }
                }

                return null;
            }

            var baseImagePath = productFinderDataItemsResult.Data.BaseImagePath;
            var itemViewModels = new List<ItemViewModel>();

            if (!showAll)
            {
                // Each prediction-backed item is paired with the confidence of its matched model
                // so the list can be sorted by it.
                var predictedItemViewModels = new Dictionary<ItemViewModel, double>();

                foreach (var productFinderDataItem in productFinderDataItemsResult.Data.Children)
                {
                    var imageSource = GetImageSourceFromImageDataKey(productFinderDataItem.Data, baseImagePath);
                    var predictedModel = GetPredictedModel(imageSource);

                    if (predictedModel != null)
                    {
                        var model = predictedModel.Value;
                        // ExpectedModel records which model this item stands for; the step itself
                        // is constructed with the original predictionDto, not with these clones.
                        var predictedDto = (PredictionDto)predictionDto.Clone();
                        predictedDto.ExpectedModel = model.Key;

                        var itemViewModel = CreateItemViewModel(app, context, productFinderDataItem, imageSource, baseImagePath, predictedDto);
                        predictedItemViewModels.Add(itemViewModel, model.Value);
                    }
                }

                // Highest confidence first: items matched at 0.8 and 0.3 are listed in that order.
                itemViewModels = predictedItemViewModels
                    .OrderByDescending(entry => entry.Value)
                    .Select(entry => entry.Key)
                    .ToList();

                // The manual-identification entry is appended only after at least one match, so
                // when nothing matched the list stays empty. Its data item carries only
                // ChildrenType, set to this finder type, and it holds no prediction.
                if (itemViewModels.Any())
                {
                    var itemViewModel = new ItemViewModel(app, context, new ProductFinderDataItem { ChildrenType = finderTypeName })
                    {
                        ImageTitleText = Strings.ProductFinderUnhappyPathText,
                        ImageSource = "icon_search_unsatisfying",
                        SecondImageSource = null,
                        Name = string.Empty,
                        ContinueButtonText = Strings.ImageRecognitionIdentifyManually,
                    };

                    itemViewModels.Add(itemViewModel);
                }
            }
            else
            {
                // Keeps the service's order and uses the mapping lookup instead of the
                // predictions, so every child gets an ExpectedModel even when no predicted model
                // covers it.
                foreach (var productFinderDataItem in productFinderDataItemsResult.Data.Children)
                {
                    var imageSource = GetImageSourceFromImageDataKey(productFinderDataItem.Data, baseImagePath);
                    var predictedDto = (PredictionDto)predictionDto.Clone();
                    predictedDto.ExpectedModel = GetImageRecognitionMappingKey(imageSource);

                    var itemViewModel = CreateItemViewModel(app, context, productFinderDataItem, imageSource, baseImagePath, predictedDto);
                    itemViewModels.Add(itemViewModel);
                }
            }

            // When no previous image is given, the main image is used as the previous step's
            // image.
            return new ProductFinderTypeViewModel(app, context, finderTitle, mainImage, baseImagePath, finderTypeName, itemViewModels, predictionDto)
            {
                Title = productFinderDataItemsResult.Data.MainTitle,
                SubTitle = productFinderDataItemsResult.Data.Children.FirstOrDefault()?.Title,
                PreviousImageSource = previousImageSource ?? mainImage,
                PreviousStepText = previousStepText,
            };
        }

        /// <summary>
        /// Used by both prediction modes, so each listed item carries its own PredictionDto; the
        /// second image comes from the child's graphic data key resolved against the base image
        /// path.
        /// </summary>
        private static PredictionItemViewModel CreateItemViewModel(IApp app, IPageInteractionContext context, ProductFinderDataItem productFinderDataItem, string imageSource, string imagePath, PredictionDto predictionDto)
        {
            return new PredictionItemViewModel(app, context, productFinderDataItem, predictionDto)
            {
                ImageSource = imageSource,
                SecondImageSource = BaseProductFinderViewModel.GetImageSource(productFinderDataItem.Data, "graphic", imagePath),
                Name = BaseProductFinderViewModel.GetName(productFinderDataItem.Data),
            };
        }

        /// <summary>
        /// Same image and name fields as the prediction overload, without a prediction.
        /// </summary>
        private static ItemViewModel CreateItemViewModel(IApp app, IPageInteractionContext context, ProductFinderDataItem productFinderDataItem, string imageSource, string imagePath)
        {
            return new ItemViewModel(app, context, productFinderDataItem)
            {
                ImageSource = imageSource,
                SecondImageSource = BaseProductFinderViewModel.GetImageSource(productFinderDataItem.Data, "graphic", imagePath),
                Name = BaseProductFinderViewModel.GetName(productFinderDataItem.Data),
            };
        }

        /// <summary>
        /// The copy shares the source's ItemViewModels list and PredictionDto, and receives the
        /// source's Title as its finder title. Title, SubTitle, PreviousImageSource and
        /// PreviousStepText, which the factories set in initializers, are not passed on here.
        /// </summary>
        public ProductFinderTypeViewModel(ProductFinderTypeViewModel productFinderTypeViewModel) : this(productFinderTypeViewModel.App, productFinderTypeViewModel.Context, productFinderTypeViewModel.Title, productFinderTypeViewModel.MainImage, productFinderTypeViewModel.BaseImagePath, productFinderTypeViewModel.FinderTypeName, productFinderTypeViewModel.ItemViewModels, productFinderTypeViewModel.PredictionDto)
        {
        }

        private ProductFinderTypeViewModel(IApp app, IPageInteractionContext context, string finderTitle, string mainImage, string baseImagePath, string finderTypeName, List<ItemViewModel> itemViewModels, PredictionDto predictionDto)
            : base(app, context, finderTitle, finderTypeName, null, baseImagePath)
        {
            PropertyViewModels = new List<PropertyViewModel>();
            ItemViewModels = itemViewModels;

            PredictionDto = predictionDto;
            MainImage = mainImage;
        }

        private PredictionDto PredictionDto { get; }

        private string MainImage { get; }

        /// <summary>
        /// File name of the selected item's primary image, for example abc.png for img/abc.png.
        /// </summary>
        protected override string FinderImageName => Path.GetFileName(GetSelectedItemViewModel().ImageSource);

        /// <summary>
        /// Rebuilt on each read from the selected item: its primary image, then its second image,
        /// each skipped when null or empty, so the list holds zero to two entries.
        /// </summary>
        protected override List<string> GalleryImages
        {
            get
            {
                var selectedItemViewModel = GetSelectedItemViewModel();
                var galleryImages = new List<string>();

                void AddImageToGallery(string imageSource)
                {
                    if (string.IsNullOrEmpty(imageSource))
                    {
                        return;
                    }

                    galleryImages.Add(imageSource);
                }

                AddImageToGallery(selectedItemViewModel.ImageSource);
                AddImageToGallery(selectedItemViewModel.SecondImageSource);

                return galleryImages;
            }
        }

        /// <summary>
        /// True only when navigation is allowed and the selected item has both images.
        /// </summary>
        protected override bool CanOpenOpenGallery => CanNavigate && GalleryImages.Count > 1;

        protected override DataItemViewModel GetCurrentItemViewModel() => GetSelectedItemViewModel();

        /// <summary>
        /// CurrentPosition must be a valid index into ItemViewModels; on an empty list the indexer
        /// throws.
        /// </summary>
        private ItemViewModel GetSelectedItemViewModel()
        {
            return ItemViewModels[CurrentPosition];
        }

        /// <summary>
        /// Selects the first item whose image file name, without extension and ignoring case,
        /// equals the given name, so ABC selects the item showing img/abc.png. An empty name or no
        /// match leaves CurrentPosition unchanged.
        /// </summary>
        internal void SelectedImage(string selectedImageName)
        {
            if (string.IsNullOrEmpty(selectedImageName))
            {
                return;
            }

            foreach (var itemViewModel in ItemViewModels)
            {
                var itemViewModelImageName = Path.GetFileNameWithoutExtension(itemViewModel.ImageSource);

                if (selectedImageName.Equals(itemViewModelImageName, StringComparison.InvariantCultureIgnoreCase))
                {
                    CurrentPosition = ItemViewModels.IndexOf(itemViewModel);
                    return;
                }
            }
        }

        /// <summary>
        /// Rebuilding from this step uses show-all mode, which lists every child instead of the
        /// ranked predictions. A step without predictions is rebuilt as the plain overview, since
        /// show-all mode copies the predictions into every item.
        /// </summary>
        protected override ProductFinderTypeViewModel CreateProductFinderTypeViewModel(string finderTypeName, string baseImagePath)
        {
            // The plain path passes MainImage as the previous image too, while the prediction path
            // passes null, which the factory replaces with MainImage. HeaderTitle is reused as the
            // finder title in both.
            return PredictionDto == null
                ? CreateProductFinderTypeViewModel(App, Context, HeaderTitle, finderTypeName, MainImage, MainImage, PreviousStepText)
                : CreateProductFinderTypeViewModel(App, Context, HeaderTitle, finderTypeName, MainImage, null, PreviousStepText, PredictionDto, true);
        }
    }
}
