/*
 * Bookmarkable wrapper pairing material of any type with its product's name; the material also
 * goes to the BookmarkItem base.
 */
using LandeRel.MyStuff;

namespace LandeRel.Common.Models
{
    public class ProductRelatedMaterial<T> : BookmarkItem<T>, IKnowHowBookmarkItem
    {
        public ProductRelatedMaterial(string productName, T material) : base(material)
        {
            Material = material;
            ProductName = productName;
        }
        public T Material { get; }
        public string ProductName { get; }
    }
}
