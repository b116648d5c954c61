/*
 * Wraps one catalog Characteristic as a name and value pair for binding, with each property set
 * through SetValue so bindings see changes.
 */
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.CatalogApi;

namespace LandeRel.SpareParts
{
    public class CharacteristicsItemViewModel : BaseViewModel
    {
        private string mName;
        private string mValue;


        /// <summary>
        /// The characteristic must be non-null, and both strings are copied once here, so later
        /// changes to it do not reach this row.
        /// </summary>
        public CharacteristicsItemViewModel(IApp app, IPageInteractionContext context, Characteristic characteristic)
            : base(app, context)
        {
            Name = characteristic.Name;
            Value = characteristic.Value;
        }

        public string Name
        {
            get { return mName; }
            set { this.SetValue(ref mName, value); }
        }

        public string Value
        {
            get { return mValue; }
            set { this.SetValue(ref mValue, value); }
        }
    }
}
