/*
 * Builds the display item for one catalog category. The constructor copies the category name,
 * picks an icon and a cover image, and derives a subtitle. For a fixed set of category ids, both
 * images are fixed resource names. For any other id they fall back to the category's first image
 * thumbnail. Name, Image, CoverImage and Subtitle route their writes through the base SetValue.
 */
namespace LandeRel.Catalog
{
    using System.Linq;
    using Common.Infrastructure;
    using Common.Models.CatalogApi;
    using Resources;

    public class CatalogItemViewModel : BaseViewModel
    {
        /// <summary>
        /// Set once in the constructor and kept so callers can reach the source definition behind
        /// this item.
        /// </summary>
        public readonly CategoryDefinition Category;

        private string mCoverImage;

        private string mImage;

        private string mName;

        private string mSubtitle;

        public CatalogItemViewModel(IApp app, IPageInteractionContext context, CategoryDefinition categoryDefinition, CatalogType catalogType) : base(app, context)
        {
            CatalogType = catalogType;

            Category = categoryDefinition;
            Name = categoryDefinition.Name;
            Image = GetImageForCategory(categoryDefinition);
            CoverImage = GetCoverImageForCategory(categoryDefinition);

            // A non-empty slogan takes priority over the subcategory count. If there is neither,
            // Subtitle stays null.
            if (!string.IsNullOrEmpty(categoryDefinition.Slogan))
            {
                Subtitle = categoryDefinition.Slogan;
            }
            else if (categoryDefinition.Subcategories?.Any() == true)
            {
                // A count of 1 picks the singular resource string. A count of 3 picks the plural
                // one and gives "3 " followed by that text.
                var suffix = categoryDefinition.Subcategories.Count == 1 ? Strings.CategoriesPageCategory : Strings.CategoriesPageCategories;

                Subtitle = $"{categoryDefinition.Subcategories.Count} {suffix}";
            }
        }

        /// <summary>
        /// Unlike the other display properties, this is a plain auto-property and is not routed
        /// through SetValue.
        /// </summary>
        public CatalogType CatalogType { get; set; }

        public string Image
        {
            get => mImage;
            set => SetValue(ref mImage, value);
        }

        public string CoverImage
        {
            get => mCoverImage;
            set => SetValue(ref mCoverImage, value);
        }

        public string Name
        {
            get => mName;
            set => SetValue(ref mName, value);
        }

        public string Subtitle
        {
            get => mSubtitle;
            set => SetValue(ref mSubtitle, value);
        }

        private static string GetImageForCategory(CategoryDefinition category)
        {
            // Ids are matched exactly, and two of them share the collections icon.
            switch (category.Id)
            {
                case "MAC_298910":
                    return "icon_nav_bathroom_systems";
                case "MAC_100002":
                    return "icon_nav_installation";
                case "MAC_100003":
                    return "icon_nav_supply_systems";
                case "MAC_100004":
                    return "icon_nav_drainage_systems";
                case "MAC_100005":
                    return "icon_nav_tools";
                case "BRC_378836":
                    return "icon_nav_collections";
                case "WebCatalog":
                    return "icon_nav_collections";
                default:
                    // Returns null when Images is null or empty, or when its first entry is null.
                    return category.Images?.FirstOrDefault()?.Thumbnail;
            }
        }

        private static string GetCoverImageForCategory(CategoryDefinition category)
        {
            switch (category.Id)
            {
                case "MAC_298910":
                    return "cover_bathroom_systems";
                case "MAC_100002":
                    return "cover_installation_systems";
                case "MAC_100003":
                    return "cover_supply_systems";
                case "MAC_100004":
                    return "cover_drainage_systems";
                case "MAC_100005":
                    return "cover_tools";
                case "BRC_378836":
                    return "cover_webcatalog";
                case "WebCatalog":
                    return "cover_webcatalog";
                default:
                    // Uses the same fallback as the icon, so for an unlisted id the icon and the
                    // cover are the same thumbnail.
                    return category.Images?.FirstOrDefault()?.Thumbnail;
            }
        }
    }
}
