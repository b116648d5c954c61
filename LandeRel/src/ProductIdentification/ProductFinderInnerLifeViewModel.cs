/*
 * Builds a product finder step where each child of one ProductFinderDataItem is shown as its own
 * item, with image and name read from that child's Data. No property choices are offered, and the
 * current item is the one at CurrentPosition.
 */
using System.Collections.Generic;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.SparePartsApi;
using Xamarin.Forms;

namespace LandeRel.ProductIdentification
{
    public class ProductFinderInnerLifeViewModel : ProductFinderStepViewModel
    {
        public ProductFinderInnerLifeViewModel(
            ProductFinderInnerLifeViewModel productFinderInnerLifeViewModel) : this(
            productFinderInnerLifeViewModel.App,
            productFinderInnerLifeViewModel.Context, productFinderInnerLifeViewModel.ProductFinderDataItem,
            productFinderInnerLifeViewModel.FinderTypeName,
            productFinderInnerLifeViewModel.FinderImageName, productFinderInnerLifeViewModel.BaseImagePath)
        {
        }

        public ProductFinderInnerLifeViewModel(IApp app, IPageInteractionContext context,
            ProductFinderDataItem productFinderDataItem, string finderTypeName, string finderImageName,
            string baseImagePath) : base(app, context, finderTypeName, finderImageName, baseImagePath)
        {
            ProductFinderDataItem = productFinderDataItem;

            var itemViewModels = new List<ItemViewModel>();

            // Unlike the property-based steps, no single child is read up front, so an empty
            // Children list just leaves the items empty.
            foreach (ProductFinderDataItem assignableChildProductFinderDataItem in productFinderDataItem.Children)
                itemViewModels.Add(new ItemViewModel(app, context, assignableChildProductFinderDataItem)
                {
                    ImageSource = GetImageSource(assignableChildProductFinderDataItem.Data),
                    Description = GetName(assignableChildProductFinderDataItem.Data)
                });

            ItemViewModels = itemViewModels;
            // Empty, not null: this step has no property choices.
            PropertyViewModels = new List<PropertyViewModel>();
        }

        protected override DataItemViewModel GetCurrentItemViewModel()
        {
            // CurrentPosition must lie between 0 and Count minus 1; with three children, position
            // 2 returns the third.
            return ItemViewModels[CurrentPosition];
        }
    }
}
