/*
 * Builds a toilet-tank step whose carousel shows the images of the first child, each labelled with
 * that child's description. The step also lists one selectable property per child, labelled by the
 * child's "Deep" value. The first property is preselected, and the selected property is the
 * current item, so Continue follows the chosen child.
 */
using System.Collections.Generic;
using System.Linq;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.SparePartsApi;
using Xamarin.Forms;

namespace LandeRel.ProductIdentification
{
    public class ProductFinderToiletTankViewModel : ProductFinderStepViewModel
    {
        /// <summary>
        /// Rebuilds from another instance's data item and settings, creating fresh item and
        /// property lists instead of sharing them.
        /// </summary>
        public ProductFinderToiletTankViewModel(ProductFinderToiletTankViewModel productFinderToiletTankViewModel) : this(productFinderToiletTankViewModel.App, productFinderToiletTankViewModel.Context, productFinderToiletTankViewModel.ProductFinderDataItem, productFinderToiletTankViewModel.FinderTypeName, productFinderToiletTankViewModel.FinderImageName, productFinderToiletTankViewModel.BaseImagePath)
        {
        }

        public ProductFinderToiletTankViewModel(IApp app, IPageInteractionContext context, ProductFinderDataItem productFinderDataItem, string finderTypeName, string finderImageName, string baseImagePath)
            : base(app, context, finderTypeName, finderImageName, baseImagePath)
        {
            ProductFinderDataItem = productFinderDataItem;

            // Requires at least one child; FirstOrDefault returns null on an empty list, and
            // reading Data from it throws.
            var data = productFinderDataItem.Children.FirstOrDefault().Data;
            var finderItemDescription = GetValue(data, "description");
            var itemViewModels = new List<ItemViewModel>();
            foreach (var image in GetImages(data))
            {
                itemViewModels.Add(new ItemViewModel(app, context, null)
                {
                    ImageSource = image,
                    Description = finderItemDescription,
                });
            }
            // Assigning the list resets CurrentPosition to 0 and marks the first image as
            // selected.
            ItemViewModels = itemViewModels;

            var propertyViewModels = new List<PropertyViewModel>();
            foreach (var childDataItem in productFinderDataItem.Children)
            {
                propertyViewModels.Add(new PropertyViewModel(app, context, childDataItem)
                {
                    DisplayText = GetValue(childDataItem.Data, "Deep"),
                    TapGestureCommand = new Command<PropertyViewModel>(selectedViewModel =>
                    {
                        SelectedPropertyViewModel = selectedViewModel;
                    })
                });
            }
            // PropertyViewModels must be assigned before selecting, because the
            // SelectedPropertyViewModel setter iterates this list.
            PropertyViewModels = propertyViewModels;
            SelectedPropertyViewModel = PropertyViewModels.FirstOrDefault();
        }

        protected override DataItemViewModel GetCurrentItemViewModel() => SelectedPropertyViewModel;
    }
}
