/*
 * Builds the know-how tab for a product from a language-filtered list of document items and a list
 * of video items. Each item gets the bookmark service's save-item collection for its kind. The
 * second constructor takes a bookmarked product and also gives each document a callback that
 * supplies its download file name.
 */
using System.Linq;
using System.Collections.Generic;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Services;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.MyStuff;
using LandeRel.Common.Extensions;

namespace LandeRel.Search.Product {
    public class KnowHowTabViewModel : BaseViewModel {

        public KnowHowTabViewModel(IApp app, IPageInteractionContext context, ProductDefinition productDefinition) : base(app, context) {

            IBookmarkService bookmarkService = app.Services.GetService<IBookmarkService>();

            // Select is deferred, so item view models are created anew each time the list is
            // enumerated, not here.
            DocumentList = productDefinition.Documents.LanguageFilteredList().Select(document =>
                                         new DocumentKnowHowItemVieModel(app, context, productDefinition.Name, bookmarkService.DocumentSaveItems, document, null));

            VideoList = productDefinition.Videos.List.Select(v => new VideoKnowHowItemViewModel(app, context, bookmarkService.VideoSaveItems, productDefinition.Name, v));
        }

        public KnowHowTabViewModel(IApp app, IPageInteractionContext context, BookmarkItem<ProductDefinition> bookmarkItem) : base(app, context) {

            IBookmarkService bookmarkService = app.Services.GetService<IBookmarkService>();

            ProductDefinition productDefinition = bookmarkItem.SaveItem;

            // The callback resolves the file name through the bookmark, and a null document passes
            // a null Url instead of throwing.
            DocumentList = productDefinition.Documents.LanguageFilteredList().Select(document =>
                                         new DocumentKnowHowItemVieModel(app, context, productDefinition.Name, bookmarkService.DocumentSaveItems, document, () => bookmarkService.ProductSaveItems.GetDownloadFileName(bookmarkItem, document?.Url)));

            VideoList = productDefinition.Videos.List.Select(video => new VideoKnowHowItemViewModel(app, context, bookmarkService.VideoSaveItems, productDefinition.Name, video));
        }

        public bool HasKnowHowItems { get {
                // Any stops at the first element, so each check builds at most one item view
                // model, and the video list is checked only when there are no documents.
                return DocumentList?.Any() == true || VideoList?.Any() == true;
            }
        }

        public IEnumerable<DocumentKnowHowItemVieModel> DocumentList { get; }
        public IEnumerable<VideoKnowHowItemViewModel> VideoList { get; }

    }
}
