/*
 * Presents a product search hit with its name, small gallery image and an article count, and opens
 * the product page when it is chosen.
 */
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Services;
using LandeRel.MyStuff;
using LandeRel.Resources;
using System.Threading.Tasks;
using Strings = LandeRel.Resources.Strings;
using LandeRel.Common.Extensions;
using LandeRel.Search.Product;

namespace LandeRel.Search
{
    public class ProductSearchItemViewModel : SearchItemViewModel
    {
        private string mInfo;

        public ProductSearchItemViewModel(ProductDefinition product, string searchText, IApp app,
            IPageInteractionContext context, ItemTyp itemTyp) : base(app, context, itemTyp)
        {
            Product = product;

            Title = product.Name;
            SearchResultType = SearchResultTypes.Product;
            ImagePath = product?.Gallery?.GetSmallPrimaryImagePath();

            SearchText = searchText;

            // A missing article list counts as zero, and only exactly one article takes the
            // singular term, so 0 reads as 0 plus the plural term.
            var countArticles = product?.Articles?.ArticlesListSize ?? 0;
            var term = countArticles == 1
                ? Strings.TermProductArticle
                : Strings.TermProductArticles;

            Info = $"{countArticles} {term}";
        }

        public ProductDefinition Product { get; }

        public string Info
        {
            get => mInfo;
            set => this.SetValue(ref mInfo, value);
        }

        public override bool IsMultilineInfo => false;

        public override async Task NavigateToItemPageAsync()
        {
            // A null CanBeCombinedWith marks a partial hit, so the full product is fetched by key
            // for the current market before the page opens; otherwise the hit itself is passed.
            if (Product.CanBeCombinedWith == null)
            {
                var product = await App.Services.GetService<IProductSearchService>().GetProduct(MarketManager.CurrentMarketCode, Product.Key);
                await NavigateToItemPageAsync(new ProductPage(product));
            }
            else
            {
                await NavigateToItemPageAsync(new ProductPage(Product));
            }
        }
    }
}
