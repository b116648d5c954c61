/*
 * Presents a spare part as a search row with its name, small image, the text from
 * GetManufactureText and an article count. One constructor takes a full spare part from a search
 * result. The other takes only an overview with an image path and keeps the key, leaving
 * SpareParts null and SearchText unset, so that title is not highlighted.
 */
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Services;
using LandeRel.MyStuff;
using LandeRel.Resources;
using LandeRel.SpareParts;
using System.Threading.Tasks;
using Strings = LandeRel.Resources.Strings;

namespace LandeRel.Search
{
    public class SparePartsSearchItemViewModel : SearchItemViewModel
    {
        private readonly string mSparePartKey;

        private string mInfo;

        public SparePartsSearchItemViewModel(SparePartDefinition spareParts, string searchText, IApp app,
            IPageInteractionContext context, ItemTyp itemTyp) :
            base(app, context, itemTyp)
        {
            SpareParts = spareParts;

            Title = spareParts.SparePartOverview?.Name;
            SearchResultType = SearchResultTypes.SpareParts;
            ImagePath = spareParts.SparePartOverview?.Image?.Small;

            SearchText = searchText;
            BeforeInfo = spareParts.GetManufactureText();

            // A missing article list counts as zero, and only exactly one article takes the
            // singular term.
            var countArticles = spareParts.SparePartOverview?.SparePartArticles?.SparePartArticlesList?.Count ?? 0;
            var term = countArticles == 1
                ? Strings.TermSparePartArticle
                : Strings.TermSparePartArticles;

            Info = $"{countArticles} {term}";
        }

        public SparePartsSearchItemViewModel(IApp app, IPageInteractionContext context, SparePartOverview overview,
            string imagePath, ItemTyp itemTyp) :
            base(app, context, itemTyp)
        {
            // The key is kept only here, as this path has no full spare part to open later.
            mSparePartKey = overview.Key;

            Title = overview.Name;
            SearchResultType = SearchResultTypes.SpareParts;
            ImagePath = imagePath;
            BeforeInfo = overview.GetManufactureText();

            var countArticles = overview.SparePartArticles?.SparePartArticlesList?.Count ?? 0;
            var term = countArticles == 1
                ? Strings.TermSparePartArticle
                : Strings.TermSparePartArticles;

            Info = $"{countArticles} {term}";
        }

        public SparePartDefinition SpareParts { get; private set; }

        public override string BeforeInfo { get; }

        public string Info
        {
            get => mInfo;
            set => this.SetValue(ref mInfo, value);
        }

        public override bool IsMultilineInfo => false;

        public override async Task NavigateToItemPageAsync()
        {
            // Rows built from an overview load the full spare part by key on first use. The result
            // is stored, so later taps reuse it, and if none comes back nothing opens.
            if (SpareParts == null)
            {
                SpareParts = await GetSparePartAsync(mSparePartKey);
            }

            if (SpareParts == null)
            {
                return;
            }

            await NavigateToItemPageAsync(new SparePartsPage(SpareParts));
        }
    }
}
