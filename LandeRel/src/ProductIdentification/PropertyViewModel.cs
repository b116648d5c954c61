/*
 * Holds the display text and selection flag for one selectable property of a
 * ProductFinderDataItem, plus a tap command; both values are set through the base class's
 * SetValue.
 */
using System.Windows.Input;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.SparePartsApi;

namespace LandeRel.ProductIdentification
{
    public class PropertyViewModel : DataItemViewModel
    {
        private string mDisplayText;
        private bool mIsSelected;

        public PropertyViewModel(IApp app, IPageInteractionContext context, ProductFinderDataItem productFinderDataItem) : base(app, context, productFinderDataItem)
        {
        }

        public string DisplayText
        {
            get => mDisplayText;
            set => SetValue(ref mDisplayText, value);
        }

        public bool IsSelected
        {
            get => mIsSelected;
            set => SetValue(ref mIsSelected, value);
        }

        /// <summary>
        /// Plain auto-property: assigning it skips SetValue, and it stays null unless a caller sets
        /// it.
        /// </summary>
        public ICommand TapGestureCommand { get; set; }
    }
}
