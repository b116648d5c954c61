/*
 * Maps a catalog item that can be combined with the product to display values: key, name,
 * article-count caption and image path, with a tap command that opens that item's product page.
 */
using System.Windows.Input;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Resources;

namespace LandeRel.Search.Product
{
    public sealed class CanBeCombinedWithItemViewModel : BaseViewModel
    {
        public CanBeCombinedWithItemViewModel(IApp app, IPageInteractionContext context,
        CanBeCombinedWithItem canBeCombinedWithItem, string imagePath)
        : base(app, context)
        {
            Key = canBeCombinedWithItem.Key;
            Title = canBeCombinedWithItem.Name;
            // A null article count reads as 0, which gives "0" with the plural term, since only
            // exactly 1 selects the singular.
            var articlesCount = canBeCombinedWithItem.NumberArticles.GetValueOrDefault();
            var wordArticles = (articlesCount == 1) ? Strings.TermProductArticle : Strings.TermProductArticles;
            Info = $"{articlesCount} {wordArticles}";
            ImagePath = imagePath;
        }

        public string Key { get; }

        public string Title { get; }

        public string Info { get; }

        public string ImagePath { get; }

        /// <summary>
        /// Each read of this property builds a fresh command that opens the product for Key.
        /// </summary>
        public ICommand TapCommand => new CanNavigateAsyncCommand(this, () => AsyncOpenProduct(Key));
    }
}
