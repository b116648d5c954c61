/*
 * Maps a catalog accessory to read-only display values for a list item, plus a tap command that
 * opens the product identified by the accessory's key.
 */
using System.Windows.Input;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Resources;

namespace LandeRel.Search.Product
{
    public class AccessoryViewModel : BaseAvailableViewModel
    {
        public AccessoryViewModel(IApp app, IPageInteractionContext context, Accessory accessory, string imagePath)
        : base(app, context)
        {
            Key = accessory.Key;
            Title = accessory.Name;
            var articlesCount = accessory.NumberArticles.GetValueOrDefault();
            // The singular term is used only for exactly 1, so 0 (including a missing count) and 2
            // or more take the plural; for example 3 becomes "3" followed by the plural term.
            var wordArticles = (articlesCount == 1) ? Strings.TermProductArticle : Strings.TermProductArticles;
            Info = $"{articlesCount} {wordArticles}";
            ImagePath = imagePath;
            // The command is created once per instance, after Key has been assigned above.
            TapCommand = new CanNavigateAsyncCommand(this, () => AsyncOpenProduct(Key));
        }

        public ICommand TapCommand { get; }

        public string Key { get; }

        public string Title { get; }

        public string Info { get; }

        public string ImagePath { get; }

        public bool IsTextSizeAdjustable => true;
    }
}
