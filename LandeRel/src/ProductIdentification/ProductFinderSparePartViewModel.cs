/*
 * Chooser item for one spare part: passes the SparePart type name and the image base path up to
 * ChooserItemViewModel, and keeps the given id, which can be read only within the assembly.
 */
using LandeRel.Common.Infrastructure;

namespace LandeRel.ProductIdentification
{
    public class ProductFinderSparePartViewModel : ChooserItemViewModel
    {
        public ProductFinderSparePartViewModel(IApp app, IPageInteractionContext context, string sparePartId,
            string baseImagePath) : base(app, context,
            ProductFinderSettings.SparePartType, baseImagePath)
        {
            mSparePartId = sparePartId;
        }

        private readonly string mSparePartId;

        internal string SparePartId => mSparePartId;
    }
}
