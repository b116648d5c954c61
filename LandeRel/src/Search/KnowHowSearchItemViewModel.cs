/*
 * Turns a product search hit into a know-how result whose three info lines summarise the product's
 * documents and videos. The constructor copies the title, image and search text from the product,
 * then fills the lines once through SetInfoLines. Opening the item loads the full product when the
 * hit is partial, then shows the product page on its know-how tab.
 */
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Services;
using LandeRel.Resources;
using System.Linq;
using System.Threading.Tasks;
using LandeRel.Search.Product;
using Strings = LandeRel.Resources.Strings;

namespace LandeRel.Search
{
    public class KnowHowSearchItemViewModel : SearchItemViewModel
    {
        private InfoLine mInfoLine1;

        private InfoLine mInfoLine2;

        private InfoLine mInfoLine3;

        /// <summary>
        /// Expects a non-null product, since its Name is read directly.
        /// </summary>
        public KnowHowSearchItemViewModel(ProductDefinition product, string searchText, IApp app,
            IPageInteractionContext context, ItemTyp searchItemTyp) : base(app, context, searchItemTyp)
        {
            Product = product;

            Title = product.Name;
            SearchResultType = SearchResultTypes.KnowHow;
            ImagePath = product.Gallery?.GetSmallPrimaryImagePath();

            SearchText = searchText;

            SetInfoLines();
        }

        public ProductDefinition Product { get; }

        public InfoLine InfoLine1
        {
            get => mInfoLine1;
            set => this.SetValue(ref mInfoLine1, value);
        }

        public InfoLine InfoLine2
        {
            get => mInfoLine2;
            set => this.SetValue(ref mInfoLine2, value);
        }

        public InfoLine InfoLine3
        {
            get => mInfoLine3;
            set => this.SetValue(ref mInfoLine3, value);
        }

        public override bool IsMultilineInfo => true;

        public override async Task NavigateToItemPageAsync()
        {
            // A search hit carries a partial product, so the full one is loaded first, as for a
            // product hit.
            var product = Product.CanBeCombinedWith == null
                ? await App.Services.GetService<IProductSearchService>().GetProduct(MarketManager.CurrentMarketCode, Product.Key)
                : Product;
            await NavigateToItemPageAsync(new ProductPage(product, ProductTabs.KnowHow));
        }

        private void SetInfoLines()
        {
            // Six slots: documents take the even ones and videos the odd ones, so once nulls are
            // dropped the lines alternate document, video, document and so on for as long as both
            // kinds last.
            var lines = new InfoLine[6];

            var documents = Product.Documents?.LanguageFilteredList();
            var videos = Product.Videos?.List;
            // Counts every document and video, not just the up to three of each placed in slots,
            // so the more text reflects the full total.
            var maxKnowHowCount = (Product.Documents?.LanguageFilteredList()?.Count ?? 0) +
                                  (Product.Videos?.List?.Count ?? 0);

            if (documents != null)
            {
                for (var i = 0; i < documents.Count && i < 3; i++)
                {
                    lines[2 * i] = InfoLine.FromDocument(documents[i]);
                }
            }

            if (videos != null)
            {
                for (var i = 0; i < videos.Count && i < 3; i++)
                {
                    lines[2 * i + 1] = InfoLine.FromVideo();
                }
            }

            var linesNonEmpty = lines.Where(line => line != null).ToArray();

            if (linesNonEmpty.Length > 0)
            {
                InfoLine1 = linesNonEmpty[0];
            }

            if (linesNonEmpty.Length > 1)
            {
                InfoLine2 = linesNonEmpty[1];
            }

            if (linesNonEmpty.Length <= 2)
            {
                return;
            }

            // With exactly three items all of them fit, so the third is shown itself; e.g. 1
            // document and 2 videos give slots d0, v0, null, v1 and lines d0, v0, v1.
            if (maxKnowHowCount == 3)
            {
                InfoLine3 = linesNonEmpty[2];
                return;
            }

            // Otherwise the third line says how many more exist: 2 documents and 3 videos give 5
            // items, lines d0 and v0, then the more text formatted with 3.
            InfoLine3 = InfoLine.FromText(
                string.Format(Strings.SearchTabMoreText, maxKnowHowCount - 2));
        }
    }
}
