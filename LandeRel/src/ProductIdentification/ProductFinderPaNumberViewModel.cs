/*
 * Builds a product finder step where the user picks a PA number from the children of one
 * ProductFinderDataItem. The first child's Data supplies the images, each shown as an item that
 * shares that child's description and holds no data item. Every child becomes a selectable
 * property labelled by its paNumber value. A tap on a property makes it the selection, which
 * GetCurrentItemViewModel returns to the step base class.
 */
using System.Collections.Generic;
using System.Linq;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.SparePartsApi;
using Xamarin.Forms;

namespace LandeRel.ProductIdentification
{
    public class ProductFinderPaNumberViewModel : ProductFinderStepViewModel
    {
        /// <summary>
        /// Rebuilds from another instance's constructor inputs, so the lists are recreated and the
        /// selection resets to the first PA number.
        /// </summary>
        public ProductFinderPaNumberViewModel(
            ProductFinderPaNumberViewModel productFinderPaNumberViewModel) : this(
            productFinderPaNumberViewModel.App,
            productFinderPaNumberViewModel.Context, productFinderPaNumberViewModel.ProductFinderDataItem,
            productFinderPaNumberViewModel.FinderTypeName,
            productFinderPaNumberViewModel.FinderImageName, productFinderPaNumberViewModel.BaseImagePath)
        {
        }

        public ProductFinderPaNumberViewModel(IApp app, IPageInteractionContext context,
            ProductFinderDataItem productFinderDataItem, string finderTypeName, string finderImageName,
            string baseImagePath) : base(app, context, finderTypeName, finderImageName, baseImagePath)
        {
            ProductFinderDataItem = productFinderDataItem;

            // Needs at least one child: with none, FirstOrDefault gives null and reading Data
            // throws.
            Dictionary<string, object> productFinderDataItemData = productFinderDataItem.Children.FirstOrDefault().Data;
            var description = GetValue(productFinderDataItemData, ProductFinderSettings.DescriptionDataKey);
            var itemViewModels = new List<ItemViewModel>();

            foreach (var imageSource in GetImages(productFinderDataItemData))
                itemViewModels.Add(new ItemViewModel(app, context, null)
                {
                    ImageSource = imageSource,
                    Description = description
                });

            ItemViewModels = itemViewModels;

            var propertyViewModels = new List<PropertyViewModel>();

            // Each child, including the first, becomes one option.
            foreach (ProductFinderDataItem assignableChildProductFinderDataItem in productFinderDataItem.Children)
                propertyViewModels.Add(new PropertyViewModel(app, context,
                    assignableChildProductFinderDataItem)
                {
                    DisplayText = GetValue(assignableChildProductFinderDataItem.Data,
                        ProductFinderSettings.PaNumberDataKey),
                    TapGestureCommand = new Command<PropertyViewModel>(selectedViewModel =>
                    {
                        SelectedPropertyViewModel = selectedViewModel;
                    })
                });

            PropertyViewModels = propertyViewModels;
            // Preselects the first PA number so a current item exists before any tap.
            SelectedPropertyViewModel = PropertyViewModels.FirstOrDefault();
        }

        protected override DataItemViewModel GetCurrentItemViewModel()
        {
            return SelectedPropertyViewModel;
        }
    }
}
