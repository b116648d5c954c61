/*
 * Offers up to two spare parts read from the first child's Data of one ProductFinderDataItem: the
 * actuator plate first, then the product itself, each added only when its id is present. Every
 * entry gets a name, number and image, plus a tap command that makes it the selection. The first
 * entry is preselected, and ContinueCommand opens whichever entry is selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.SparePartsApi;
using Xamarin.Forms;

namespace LandeRel.ProductIdentification
{
    public class ProductFinderRetrofitSetViewModel : ChooserViewModel
    {
        public ProductFinderRetrofitSetViewModel(IApp app, IPageInteractionContext context,
            ProductFinderDataItem productFinderDataItem, string baseImagePath) : base(app, context)
        {
            // Only the first child is read; with no children, FirstOrDefault gives null and
            // reading Data throws.
            Dictionary<string, object> productFinderDataItemData = productFinderDataItem.Children.FirstOrDefault().Data;
            var chooserItemViewModels = new List<ChooserItemViewModel>();
            var actuatorPlateId = BaseProductFinderViewModel.GetValue(productFinderDataItemData, ProductFinderSettings.ActuatorPlateIdDataKey);

            // A null or empty id drops the entry, so if only the product id is present the list
            // holds just the product.
            if (!string.IsNullOrEmpty(actuatorPlateId))
                chooserItemViewModels.Add(new ProductFinderSparePartViewModel(app, context,
                    actuatorPlateId, baseImagePath)
                {
                    Name = BaseProductFinderViewModel.GetValue(productFinderDataItemData, ProductFinderSettings.ActuatorPlateNameDataKey),
                    Description = BaseProductFinderViewModel.GetValue(productFinderDataItemData, ProductFinderSettings.ActuatorPlateNrDataKey),
                    ImageSource = BaseProductFinderViewModel.GetImageSource(productFinderDataItemData,
                        ProductFinderSettings.ActuatorPlateImageDataKey, baseImagePath),
                    TapGestureCommand = new Command<ChooserItemViewModel>(selectedViewModel =>
                    {
                        SelectedChooserItemViewModel = selectedViewModel;
                    })
                });

            var productId = BaseProductFinderViewModel.GetValue(productFinderDataItemData, ProductFinderSettings.IdDataKey);

            if (!string.IsNullOrEmpty(productId))
                chooserItemViewModels.Add(new ProductFinderSparePartViewModel(app, context,
                    productId, baseImagePath)
                {
                    Name = BaseProductFinderViewModel.GetValue(productFinderDataItemData, ProductFinderSettings.NameDataKey),
                    Description = BaseProductFinderViewModel.GetValue(productFinderDataItemData, ProductFinderSettings.NrDataKey),
                    ImageSource = BaseProductFinderViewModel.GetImageSource(productFinderDataItemData, ProductFinderSettings.ImageDataKey,
                        baseImagePath),
                    TapGestureCommand = new Command<ChooserItemViewModel>(selectedViewModel =>
                    {
                        SelectedChooserItemViewModel = selectedViewModel;
                    })
                });

            ChooserItemViewModels = chooserItemViewModels;
            // First throws when neither id was present, because the list is then empty; when both
            // exist, the actuator plate is preselected.
            SelectedChooserItemViewModel = ChooserItemViewModels.First();
        }

        /// <summary>
        /// A new command is built on every read. The as cast gives null if the selection is not a
        /// spare part view model, though every entry added here is one.
        /// </summary>
        public override ICommand ContinueCommand => new AsyncLoadingCommand(
            () => AsyncOpenItem(SelectedChooserItemViewModel as ProductFinderSparePartViewModel));
    }
}
