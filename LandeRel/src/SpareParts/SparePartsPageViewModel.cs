/*
 * Builds the view model for a spare-part detail page from one SparePartDefinition. The constructor
 * turns the overview's article list and the definition's additional information, characteristics,
 * main articles and related spare parts into child view models, so the page binds to ready lists.
 * Computed properties derive tab state, image paths and the manufacture range, and raise change
 * notifications for dependent flags when the tab, sticky-header or refresh state changes. Image
 * paths come from the bookmark service and use the bookmark item passed in, which may be null.
 * Activating the context records the part in recent searches, and the sheet menu offers
 * bookmarking, sharing and an optional data sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Services;
using LandeRel.Common.Views;
using LandeRel.MyStuff;
using LandeRel.Resources;
using LandeRel.Search;
using IApp = LandeRel.Common.Infrastructure.IApp;

namespace LandeRel.SpareParts
{
    public sealed class SparePartsPageViewModel : FontSizeAdjustableViewModel, INavigationAwareContext
    {
        /// <summary>
        /// Text for the position column of the table header row built in the constructor.
        /// </summary>
        private const string PositionSymbol = "#";

        /// <summary>
        /// Compared with SelectedTabIndex; any other index shows neither the articles nor the
        /// information section.
        /// </summary>
        private const int ArticlesTabIndex = 0;
        private const int InformationTabIndex = 1;

        private readonly IBookmarkService mBookmarkService;
        private readonly IRecentSearchService mRecentSearchService;
        private readonly SparePartDefinition mSparePartDefinition;

        /// <summary>
        /// Null when the page was not opened with a bookmark item, as in pages created by
        /// OpenExtendedView.
        /// </summary>
        private readonly BookmarkItem<SparePartDefinition> mBookmarkItem;
        /// <summary>
        /// Receives each new refreshing state; may be null, so it is only invoked through a
        /// null-conditional call.
        /// </summary>
        private readonly Action<bool> mRefreshAction;

        private List<AdditionalInformationViewModel> mAdditionalInformation;
        private List<ArticleItemViewModel> mArticles;

        private IList<CharacteristicsItemViewModel> mCharacteristics;
        private bool mIsTitleVisible;
        private List<MainArticleItemViewModel> mMainArticles;
        private bool mMainArticlesExpandable;
        private List<SparePartsSearchItemViewModel> mRelatedSpareParts;
        private ArticleItemViewModel mTableHeader;
        private bool mIsSparePartsRefreshing;
        private int mSelectedTabIndex;
        private bool mIsStickyHeaderVisible;

        public SparePartsPageViewModel(
            IApp app,
            IPageInteractionContext context,
            SparePartDefinition sparePartDefinition,
            BookmarkItem<SparePartDefinition> bookmarkItem,
            Action<bool> refreshAction,
            bool isExtendedView = true)
            : base(app, context)
        {
            mSparePartDefinition = sparePartDefinition;
            mBookmarkItem = bookmarkItem;
            mRefreshAction = refreshAction;
            mBookmarkService = app.Services.GetService<IBookmarkService>();
            mRecentSearchService = app.Services.GetService<IRecentSearchService>();

            IsExtendedView = isExtendedView;

            mArticles = new List<ArticleItemViewModel>();
            // The header row uses the same item view model type as the article rows, with the
            // position symbol and the localized article caption as its texts.
            TableHeader = new ArticleItemViewModel(app, context, PositionSymbol, null, Strings.SparePartsArticlesArticle, ArticleItemType.Unknown, null);
            mAdditionalInformation = new List<AdditionalInformationViewModel>();
            mCharacteristics = new List<CharacteristicsItemViewModel>();
            mMainArticles = new List<MainArticleItemViewModel>();
            mRelatedSpareParts = new List<SparePartsSearchItemViewModel>();

            // Each source collection is optional; a missing list leaves its target list empty,
            // which makes the matching *Visible flag false.
            if (Overview?.SparePartArticles?.SparePartArticlesList != null)
            {
                foreach (var item in Overview.SparePartArticles.SparePartArticlesList)
                {
                    mArticles.Add(new ArticleItemViewModel(app, context, item));
                }
            }

            if (mSparePartDefinition.AdditionalInformation != null)
            {
                foreach (var item in mSparePartDefinition.AdditionalInformation)
                {
                    mAdditionalInformation.Add(new AdditionalInformationViewModel(app, context, item));
                }
            }

            if (mSparePartDefinition.Characteristics?.List != null)
            {
                foreach (var item in mSparePartDefinition.Characteristics.List)
                {
                    mCharacteristics.Add(new CharacteristicsItemViewModel(app, context, item));
                }
            }

            if (mSparePartDefinition.MainArticles?.List != null)
            {
                foreach (var item in mSparePartDefinition.MainArticles.List)
                {
                    mMainArticles.Add(new MainArticleItemViewModel(app, context, item));
                }
            }

            if (mSparePartDefinition.RelatedSpareParts?.List != null)
            {
                foreach (var item in mSparePartDefinition.RelatedSpareParts.List)
                {
                    // Related parts show the small image variant, resolved through GetImagePath
                    // like every other image path here.
                    mRelatedSpareParts.Add(new SparePartsSearchItemViewModel(app, context, item, GetImagePath(item.Image?.Small), ItemTyp.RelatedSparePartItem)
                    {
                        SearchResultType = SearchResultTypes.None,
                        IsTextSizeAdjustable = true
                    });
                }
            }

            OpenExtendedViewCommand = new CanNavigateAsyncCommand(this, OpenExtendedView);
            // The gallery command can run only while HasImage is true, so it depends on a
            // non-empty large image path.
            OpenGalleryCommand = new CanNavigateAsyncCommand(this, OpenGallery, () => HasImage);
        }

        public ICommand OpenExtendedViewCommand { get; }
        public ICommand OpenGalleryCommand { get; }

        /// <summary>
        /// Shorthand for the definition's overview; the members that read Overview directly, such
        /// as Name and ImageSource, do not check it for null.
        /// </summary>
        private SparePartOverview Overview => mSparePartDefinition.SparePartOverview;

        public bool IsTitleVisible
        {
            get => mIsTitleVisible;
            set => SetValue(ref mIsTitleVisible, value);
        }

        public int SelectedTabIndex
        {
            get => mSelectedTabIndex;
            set
            {
                // ShowArticles, ShowInformation and IsFloaterImageVisible are computed from the
                // tab index, so they need explicit notifications after the stored value changes.
                SetValue(ref mSelectedTabIndex, value);
                RaisePropertyChanged(nameof(ShowArticles));
                RaisePropertyChanged(nameof(ShowInformation));
                RaisePropertyChanged(nameof(IsFloaterImageVisible));
            }
        }

        public bool ShowTabs => IsExtendedView;

        public string ArticleListTabTitle => Strings.SparePartsArticleListTabTitle;
        public string InformationTabTitle => Strings.SparePartsInformationTabTitle;

        public bool ShowArticles => SelectedTabIndex == ArticlesTabIndex;
        public bool ShowInformation => SelectedTabIndex == InformationTabIndex;

        public bool HasImage => !string.IsNullOrEmpty(ImageSource);

        /// <summary>
        /// The thumbnail floater appears only on the articles tab, while the sticky header is shown
        /// and an image exists.
        /// </summary>
        public bool IsFloaterImageVisible => HasImage && IsStickyHeaderVisible && ShowArticles;

        public bool IsStickyHeaderVisible
        {
            // The getter ANDs the stored flag with HasImage, so a stored true still reads as false
            // when there is no image.
            get => mIsStickyHeaderVisible && HasImage;
            set
            {
                SetValue(ref mIsStickyHeaderVisible, value);
                RaisePropertyChanged(nameof(IsFloaterImageVisible));
            }
        }
        public string ImageSource => GetImagePath(Overview.Image?.Large);
        public string FloaterImageSource => GetImagePath(Overview.Image?.Thumbnail);

        public string Name => Overview.Name;

        /// <summary>
        /// From 2010 and To 2015 gives "2010 - 2015"; From 2010 with no To gives "2010"; no From
        /// gives an empty string even if To has a value.
        /// </summary>
        public string ManufactureText
        {
            get
            {
                if (!Overview.ManufactureFrom.HasValue)
                {
                    return string.Empty;
                }

                if (!Overview.ManufactureTo.HasValue)
                {
                    return Overview.ManufactureFrom.ToString();
                }

                return $"{Overview.ManufactureFrom} - {Overview.ManufactureTo}";
            }
        }

        public List<ArticleItemViewModel> Articles
        {
            get => mArticles;
            set { SetValue(ref mArticles, value); }
        }

        public ArticleItemViewModel TableHeader
        {
            get => mTableHeader;
            set => SetValue(ref mTableHeader, value);
        }

        /// <summary>
        /// Set only in the constructor; ShowTabs and every *Visible flag of the optional sections
        /// depend on it.
        /// </summary>
        public bool IsExtendedView { get; }

        public List<AdditionalInformationViewModel> AdditionalInformation
        {
            get => mAdditionalInformation;
            set { SetValue(ref mAdditionalInformation, value); }
        }

        /// <summary>
        /// The optional sections are shown only in the extended view and only when their list has
        /// at least one item.
        /// </summary>
        public bool AdditionalInformationVisible => AdditionalInformation.Any() && IsExtendedView;

        public IList<CharacteristicsItemViewModel> Characteristics
        {
            get => mCharacteristics;
            set { SetValue(ref mCharacteristics, value); }
        }

        public bool CharacteristicsVisible => Characteristics.Any() && IsExtendedView;

        public List<MainArticleItemViewModel> MainArticles
        {
            get => mMainArticles;
            set { SetValue(ref mMainArticles, value); }
        }

        public bool MainArticlesVisible => MainArticles.Any() && IsExtendedView;

        public bool MainArticlesExpandable
        {
            get => mMainArticlesExpandable;
            set { SetValue(ref mMainArticlesExpandable, value); }
        }

        public List<SparePartsSearchItemViewModel> RelatedSpareParts
        {
            get => mRelatedSpareParts;
            set { SetValue(ref mRelatedSpareParts, value); }
        }

        public bool RelatedSparePartsVisible => RelatedSpareParts.Any() && IsExtendedView;

        private void SaveToRecentItems()
        {
            // The key is null when the definition has no overview; the whole definition is stored
            // with the entry.
            var recentItem = new RecentSearchItem
            {
                Key = mSparePartDefinition.SparePartOverview?.Key,
                SearchResultType = SearchResultTypes.SpareParts,
                SpareParts = mSparePartDefinition,
            };

            mRecentSearchService.SaveItem(recentItem);
        }

        public bool ShowSparePartsDetails => !IsSparePartsRefreshing;

        public bool IsSparePartsRefreshing
        {
            get => mIsSparePartsRefreshing;
            // Besides storing the value, the callback notifies ShowSparePartsDetails and passes
            // the current state to the refresh action supplied by the creator.
            set => SetValue(ref mIsSparePartsRefreshing, value, nameof(IsSparePartsRefreshing), () =>
            {
                RaisePropertyChanged(nameof(ShowSparePartsDetails));
                mRefreshAction?.Invoke(mIsSparePartsRefreshing);
            });
        }

        /// <summary>
        /// The bookmark item is passed through unchanged, including when it is null.
        /// </summary>
        private string GetImagePath(string imageUri) =>
            mBookmarkService.SparePartSaveItems.GetImagePath(mBookmarkItem, imageUri);

        public override IList<BaseSheetMenuItem> GetMenuItems()
        {
            // When the page was not opened with a bookmark item, a new one wraps the definition so
            // the bookmark, data-sheet and save calls below have an item to work on.
            var item = mBookmarkItem ?? new BookmarkItem<SparePartDefinition>(mSparePartDefinition);

            // Toggles between a remove and a save entry; the save entry's callback downloads the
            // item only when SparePartsBookmarkService.DownloadItem is true.
            var bookmarkItem = mBookmarkService.SparePartSaveItems.IsBookmarked(item)
                ? (BaseSheetMenuItem)new RemoveBookmarkSheetMenuItem<SparePartDefinition, BookmarkItem<SparePartDefinition>>(mBookmarkService.SparePartSaveItems, item)
                : new SaveBookmarkSheetMenuItem<SparePartDefinition, BookmarkItem<SparePartDefinition>>(mBookmarkService.SparePartSaveItems, item, () =>
                {
                    if (!SparePartsBookmarkService.DownloadItem)
                    {
                        return;
                    }

                    mBookmarkService.SparePartSaveItems.Download(item);
                });

            // Unlike Key in SaveToRecentItems, this reads SparePartOverview.Key without a null
            // check.
            var shareMenuItem = new ProductNumberShareMenuItem(App.Services.GetService<IShareService>(), mSparePartDefinition.SparePartOverview.Key);
            var menuItems = new List<BaseSheetMenuItem> { bookmarkItem, shareMenuItem };

            // The data sheet entry is added only when GetUrl returns a non-empty URL.
            var (url, text) = DataSheetPdfMenuItem.GetUrl(mBookmarkService.SparePartSaveItems, item);

            if (!string.IsNullOrEmpty(url))
            {
                menuItems.Add(new DataSheetPdfMenuItem(Context.Navigation, url, text));
            }

            return menuItems;
        }

        private async Task OpenExtendedView()
        {
            try
            {
                // When the catalog is not reachable the command does nothing and no page is
                // opened.
                if (!ConnectivityProvider.IsCatalogReachable())
                {
                    return;
                }

                // The new view model gets no bookmark item and no refresh action, and
                // isExtendedView keeps its default of true, so the new page shows the tabs and
                // optional sections. Any exception while opening the page is caught and discarded.
                var page = new SparePartsPage { BindingContext = new SparePartsPageViewModel(App, Context, mSparePartDefinition, null, null) };
                await NavigateToPageAsync(page, true);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private async Task OpenGallery()
        {
            // The gallery holds only the large image and opens at index 0.
            var page = new FullscreenGalleryPage(new List<string> { ImageSource }, 0);
            await NavigateToModalPageAsync(page);
        }

        /// <summary>
        /// Every activation saves the part again; whether repeated saves create duplicate entries
        /// depends on the recent search service.
        /// </summary>
        public void OnContextActivated()
        {
            SaveToRecentItems();
        }

        /// <summary>
        /// No work is needed when the context is deactivated.
        /// </summary>
        public void OnContextDeactivated() { }
    }
}
