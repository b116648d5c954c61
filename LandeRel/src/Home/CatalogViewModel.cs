/*
 * Backs one catalog page: it works out a category id and a catalog type from the item it was
 * given, then either lists that category's subcategories or, for a category without subcategories,
 * loads its products and spare parts into two tabbed lists. Loading starts on a background task
 * from the constructor. Each load replaces the one shared cancellation token source before it
 * awaits, and a canceled wait returns early with IsRefreshing cleared. Error state runs through
 * HasError: connectivity changes and failed searches set it, and clearing it reloads the catalog.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using LandeRel.Catalog;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Services;
using LandeRel.Resources;
using LandeRel.Search;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LandeRel.Home
{
  public sealed class CatalogViewModel : BaseViewModel
  {
    /// <summary>
    /// Passed as the limit to both the products fetch and the spare parts fetch in LoadItem, so
    /// each list is requested with the same cap.
    /// </summary>
    private const int CategoryItemsFetchLimit = 60;
    /// <summary>
    /// The tab indices pick which list is visible and which list IsNoContentViewVisible checks; no
    /// other index has a list.
    /// </summary>
    private const int ProductsTabIndex = 0;
    private const int SparePartsTabIndex = 1;

    private readonly ICategorySearchService mCategorySearchService;
    /// <summary>
    /// Shared by LoadCatalog and LoadItem, replaced at the start of each, and disposed in Dispose.
    /// </summary>
    private CancellationTokenSource mCategoriesFetchTaskTokenSource;
    private ObservableCollection<CatalogItemViewModel> mCategoriesFullList;
    private readonly CatalogItemViewModel mCatalogItemViewModel;
    private bool mIsProductsAndSparePartsVisible;
    private ObservableCollection<ProductSearchItemViewModel> mProductsList;
    private int mSelectedTabIndex;
    private bool mShowProductsAndSparePartsTabBarControl;
    private ObservableCollection<SparePartsSearchItemViewModel> mSparePartsList;
    private bool mSparePartsListVisible;
    private bool mSparePartsCellVisible;
    private string mTitle;
    private readonly CatalogType mCatalogType;
    private bool mDocumentsCellVisible;
    private string mCategoriesDocumentsCountText;
    /// <summary>
    /// Set from every search in LoadCatalog that is not canceled; OpenDocumentsCommand reads its
    /// Overviews, and the documents cell is shown only when that list is non-empty.
    /// </summary>
    private CategoryDefinition mLoadedCategory;

    /// <summary>
    /// Starts true because SelectedTabIndex starts at the products tab index, 0.
    /// </summary>
    private bool mProductsListVisible = true;

    public CatalogViewModel(IApp app, IPageInteractionContext context, CatalogItemViewModel catalogItemViewModel)
      : base(app, context)
    {
      // Null for the root page. ReloadCatalog reuses it, and LoadItem reads its Category;
      // LoadCatalog only calls LoadItem when this item is non-null.
      mCatalogItemViewModel = catalogItemViewModel;
      // This no-connection popover is the starting value; CreateErrorPopover and
      // OnConnectivityChanged replace it later.
      ErrorPopover = ErrorPopover.GetNoConnectionPopover();
      mCategorySearchService = app.Services.GetService<ICategorySearchService>();
      NavigateCatalogCommand = new CanNavigateAsyncCommand<CatalogItemViewModel>(this, OpenCatalogItem);
      // Switches this page to the tabbed lists on the spare parts tab and fetches both lists for
      // the page's own category.
      OpenSparePartsCommand = new CanNavigateAsyncCommand(this, () => LoadItem(SparePartsTabIndex, ItemTyp.CatalogItem));
      OpenDocumentsCommand = new CanNavigateAsyncCommand(this, async () =>
      {
        var page = new CatalogDocumentsPage
        {
          BindingContext = new CatalogDocumentsViewModel(App, Context, mLoadedCategory.Overviews)
        };
        await NavigateToPageAsync(page, false);
      });

      // The catalog type must be set before loading starts, because LoadCatalog passes it to every
      // subcategory item and CanShowSparePartsCell and the tab bar read it.
      string categoryId = GetCategoryId(catalogItemViewModel);
      mCatalogType = GetCatalogType(catalogItemViewModel, categoryId);

      // we are fetching on a different thread here so the navigation can take place immediately
      // and the fetching can take place afterwards
      Task.Run(async () => await LoadCatalog(catalogItemViewModel, categoryId));
    }

    public string NoContentText => Strings.CategoriesNoContent;

    public string ProductsTabTitle => Strings.SearchTabProductsTitle;

    public string SparePartsTabTitle => Strings.SearchTabSparePartsTitle;

    public string Title
    {
      get => mTitle;
      set => SetValue(ref mTitle, value);
    }

    /// <summary>
    /// The categories list is hidden whenever there is an error, whatever it contains.
    /// </summary>
    public bool IsCategoriesVisible => !HasError;

    public bool IsProductsAndSparePartsVisible
    {
      get => mIsProductsAndSparePartsVisible;
      set => SetValue(ref mIsProductsAndSparePartsVisible, value);
    }

    public ObservableCollection<CatalogItemViewModel> CategoriesFullList
    {
      get => mCategoriesFullList;
      set => SetValue(ref mCategoriesFullList, value);
    }

    public ObservableCollection<ProductSearchItemViewModel> ProductsList
    {
      get => mProductsList;
      set => SetValue(ref mProductsList, value);
    }

    public ObservableCollection<SparePartsSearchItemViewModel> SparePartsList
    {
      get => mSparePartsList;
      set => SetValue(ref mSparePartsList, value);
    }

    public bool SparePartsListVisible
    {
      // The visible value is the stored flag combined with no error, which is why
      // OnHasErrorChanged raises these properties again.
      get => mSparePartsListVisible && !HasError;
      set => SetValue(ref mSparePartsListVisible, value);
    }

    public bool ShowProductsAndSparePartsTabBarControl
    {
      get => mShowProductsAndSparePartsTabBarControl && !HasError;
      set => SetValue(ref mShowProductsAndSparePartsTabBarControl, value);
    }

    public bool ProductsListVisible
    {
      get => mProductsListVisible && !HasError;
      set => SetValue(ref mProductsListVisible, value);
    }

    public int SelectedTabIndex
    {
      get => mSelectedTabIndex;
      set
      {
        // The index is stored first because UpdateProductAndSparePartsListVisibility reads
        // SelectedTabIndex to decide which list to show.
        SetValue(ref mSelectedTabIndex, value);
        UpdateProductAndSparePartsListVisibility();
      }
    }

    public bool IsNoContentViewVisible
    {
      get
      {
        // Never shown while loading. Otherwise it is shown when the selected tab's list is null or
        // empty; for example, tab 1 with SparePartsList null gives true.
        if (IsRefreshing)
        {
          return false;
        }

        if (SelectedTabIndex == ProductsTabIndex)
        {
          return !(ProductsList?.Any() ?? false);
        }

        if (SelectedTabIndex == SparePartsTabIndex)
        {
          return !(SparePartsList?.Any() ?? false);
        }

        return false;
      }
    }

    public bool SparePartsCellVisible
    {
      get => mSparePartsCellVisible;
      set => SetValue(ref mSparePartsCellVisible, value);
    }

    public ICommand NavigateCatalogCommand { get; }

    public string CategoriesSparePartsText => Strings.CategoriesSpareParts;

    public ICommand OpenSparePartsCommand { get; }

    public bool DocumentsCellVisible
    {
      get => mDocumentsCellVisible;
      set => SetValue(ref mDocumentsCellVisible, value);
    }

    public string CategoriesDocumentsText => Strings.CategoriesDocuments;

    public string CategoriesDocumentsCountText
    {
      get => mCategoriesDocumentsCountText;
      set => SetValue(ref mCategoriesDocumentsCountText, value);
    }

    public ICommand OpenDocumentsCommand { get; }

    /// <summary>
    /// A new Command instance is built on each read of this property.
    /// </summary>
    public ICommand CloseCommand => new Command(Close);

    /// <summary>
    /// A null item means the root page, which gets the browse-catalog title.
    /// </summary>
    private static string GetCategoryName(CatalogItemViewModel catalogItemViewModel) => catalogItemViewModel?.Name
                                                                                        ?? Strings.CategoriesBrowseCatalog;

    private async Task OpenCatalogItem(CatalogItemViewModel catalogItemViewModel)
    {
      // Web-type items do not navigate. They open the URL from the online settings in an external
      // browser, without awaiting it, and do nothing when that URL is empty.
      if (catalogItemViewModel?.CatalogType == CatalogType.Web)
      {
        var url = await OnlineSettingsManager.GetExternalWebCatalogUrlAsync();

        if (string.IsNullOrEmpty(url)) return;

        _ = BrowserEx.OpenExternalAsync(url);
        return;
      }

      // Every other item pushes a new page backed by a fresh CatalogViewModel, which loads that
      // item's category on its own.
      var page = new CatalogPage
      {
        BindingContext = new CatalogViewModel(App, Context, catalogItemViewModel)
      };
      await NavigateToPageAsync(page, false);
    }

    private static CatalogType GetCatalogType(CatalogItemViewModel catalogItemViewModel, string categoryId)
    {
      // Known ids override the item's own type; any other id falls back to the item's type, or to
      // Root when the item is null.
      switch (categoryId)
      {
        case "ROC_374547":
          return CatalogType.Root;
        case "MAC_298910":
        case "MAC_100002":
        case "MAC_100003":
        case "MAC_100004":
          return CatalogType.System;
        case "MAC_100005":
          return CatalogType.Tools;
        case "WebCatalog":
          return CatalogType.Web;
        case "BRC_378836":
          return CatalogType.Series;
      }

      return catalogItemViewModel?.CatalogType ?? CatalogType.Root;
    }

    private static string GetCategoryId(CatalogItemViewModel catalogItemViewModel)
      => catalogItemViewModel?.Category?.Id ?? "ROC_374547";

    /// <summary>
    /// Used as the retry command of error popovers and when HasError clears; it reloads the item
    /// this page was built with.
    /// </summary>
    private async Task ReloadCatalog()
    {
      string categoryId = GetCategoryId(mCatalogItemViewModel);
      await LoadCatalog(mCatalogItemViewModel, categoryId);
    }

    /// <summary>
    /// Asynchronously loads the new items from the API and replaces the contents of <see cref="CategoriesFullList"/>
    /// once the API call finishes execution.
    /// Cancels any existing <see cref="mCategoriesFetchTaskTokenSource"/>.
    /// </summary>
    private async Task LoadCatalog(CatalogItemViewModel catalogItemViewModel, string categoryId)
    {
      ObjectExtensions.ExchangeNewCancellationTokenSource(ref mCategoriesFetchTaskTokenSource);
      // The token is captured before any await, so this call checks its own token even after
      // another load replaces the field.
      var cancellationToken = mCategoriesFetchTaskTokenSource.Token;
      HasError = false;

      // since we are navigating to the Root category before the query takes place, we
      // must redirect to the real item actual category (along with its subcategories)
      if (catalogItemViewModel != null && catalogItemViewModel.Category.Subcategories?.Any() != true)
      {
        // Subcategories that are null count as empty here, because ?.Any() != true covers both
        // cases. Such a leaf shows its products and spare parts on the products tab instead of a
        // category list.
        await LoadItem(ProductsTabIndex, ItemTyp.CatalogItem);
        return;
      }

      // Tracking happens only when the analytics key yields a name, and the call is not awaited.
      string marketEventName = AnalyticsKeys.GetMarketEventName(catalogItemViewModel?.Category);
      if (!string.IsNullOrEmpty(marketEventName))
      {
        App.TrackMarketEventAsync(AnalyticsKeys.CatalogEventName, marketEventName);
      }

      Title = GetCategoryName(catalogItemViewModel);
      // The old entries are cleared before the search so that stale subcategories are not shown
      // while IsRefreshing is true.
      CategoriesFullList?.Clear();
      IsRefreshing = true;
      SparePartsCellVisible = CanShowSparePartsCell(categoryId);

      // The token is not passed to the search itself; it only governs the wait in WithCancellation
      // below.
      var categorySearchTask = mCategorySearchService.SearchCategory(categoryId, 2, CategoryContentFilter.Products);

      try
      {
        await categorySearchTask.WithCancellation(cancellationToken);
      }
      catch (TaskCanceledException)
      {
        IsRefreshing = false;
        return;
      }

      // Reading Result does not block here, because the await above has already finished the task.
      var categorySearch = categorySearchTask.Result;
      mLoadedCategory = categorySearch.Category;
      IsRefreshing = false;

      DocumentsCellVisible = HasDocuments(categorySearch);
      // For example, three overviews give "3 " followed by the PDF media label; with no documents
      // the text is empty.
      CategoriesDocumentsCountText = DocumentsCellVisible ? $"{categorySearch?.Category?.Overviews?.Count} {Strings.MediaTypPdf}" : string.Empty;

      // If the search succeeds but Subcategories is null, the list stays cleared. On failure,
      // HasError is set and a popover offers ReloadCatalog as the retry.
      if (string.IsNullOrEmpty(categorySearch.Error))
      {
        if (categorySearch.Category.Subcategories != null)
        {
          var subcategoriesViewModels = categorySearch.Category.Subcategories.Select(categoryDefinition =>
            new CatalogItemViewModel(App, Context, categoryDefinition, mCatalogType)).ToList();

          // The extra entries are added after the API subcategories in a fixed order, series first
          // and web catalog second; both helpers return null for any id other than the root id.
          var weltaviaSeriesCategoryItem = await CreateWeltaviaSeriesCatalogItemViewModel(categoryId);

          if (weltaviaSeriesCategoryItem != null)
          {
            subcategoriesViewModels.Add(weltaviaSeriesCategoryItem);
          }
          var webCatalogCategoryItem = await CreateWebCatalogItemViewModelAsync(categoryId);

          if (webCatalogCategoryItem != null)
          {
            subcategoriesViewModels.Add(webCatalogCategoryItem);
          }

          CategoriesFullList = new ObservableCollection<CatalogItemViewModel>(subcategoriesViewModels);
        }
      }
      else
      {
        HasError = true;
        CreateErrorPopover(categorySearch.Error, new AsyncCommand(ReloadCatalog));
      }
    }

    /// <summary>
    /// Searches a fixed series category and returns its child with the id that GetCatalogType maps
    /// to Series. The child is typed Series and takes the parent's name. It returns null for a
    /// search error, a missing child, or a child whose Subcategories is null.
    /// </summary>
    private async Task<CatalogItemViewModel> CreateWeltaviaSeriesCatalogItemViewModel(string categoryId)
    {
      if (categoryId != "ROC_374547") // only for root catalog services
      {
        return null;
      }

      var weltaviaSeriesCategorySearch = await mCategorySearchService.SearchCategory(
        "SRC_374549", 2, CategoryContentFilter.Products); // hardcoded Weltavia series id

      if (!string.IsNullOrEmpty(weltaviaSeriesCategorySearch.Error)) return null;

      var seriesSubcategory = weltaviaSeriesCategorySearch.Category.Subcategories?
        .FirstOrDefault(subcategory => subcategory.Id == "BRC_378836"); // hardcoded series id - Series

      if (seriesSubcategory?.Subcategories != null)
      {
        return new CatalogItemViewModel(App, Context, seriesSubcategory, CatalogType.Series)
        {
          Name = weltaviaSeriesCategorySearch.Category.Name
        };
      }

      return null;
    }

    /// <summary>
    /// The entry gets the "WebCatalog" id, which GetCatalogType maps to Web, so tapping it goes
    /// through the browser branch of OpenCatalogItem. It is added only when the online settings
    /// supply a URL.
    /// </summary>
    private async Task<CatalogItemViewModel> CreateWebCatalogItemViewModelAsync(string categoryId)
    {
      if (categoryId != "ROC_374547") // only for root catalog services
      {
        return null;
      }

      string url = await OnlineSettingsManager.GetExternalWebCatalogUrlAsync();
      if (string.IsNullOrEmpty(url))
      {
        return null;
      }

      var webCatalogCategoryDefinition = new CategoryDefinition
      {
        Id = "WebCatalog",
        Name = await OnlineSettingsManager.GetExternalWebCatalogDisplayNameAsync()
      };

      return new CatalogItemViewModel(App, Context, webCatalogCategoryDefinition, CatalogType.Web);
    }

    /// <summary>
    /// Always loads for the category of the item this page was built with. Both fetches run at
    /// once, and itemTyp is passed through to every row view model.
    /// </summary>
    private async Task LoadItem(int tabIndex, ItemTyp itemTyp)
    {
      ObjectExtensions.ExchangeNewCancellationTokenSource(ref mCategoriesFetchTaskTokenSource);
      var cancellationToken = mCategoriesFetchTaskTokenSource.Token;
      HasError = false;
      IsProductsAndSparePartsVisible = true;
      IsRefreshing = true;
      // Setting the tab here updates visibility while IsRefreshing is true, so the chosen list is
      // shown as loading.
      SelectedTabIndex = tabIndex;
      Title = mCatalogItemViewModel.Category.Name;
      SparePartsList?.Clear();
      ProductsList?.Clear();
      var sparePartsSearchTask = mCategorySearchService.GetSparePartsForCategory(mCatalogItemViewModel.Category.Id, CategoryItemsFetchLimit);
      var productsSearchTask = mCategorySearchService.GetProductsForCategory(mCatalogItemViewModel.Category.Id, CategoryItemsFetchLimit);

      try
      {
        // If the wait is canceled, neither list is replaced and both stay cleared.
        await Task.WhenAll(sparePartsSearchTask, productsSearchTask).WithCancellation(cancellationToken);
      }
      catch (TaskCanceledException)
      {
        IsRefreshing = false;
        return;
      }

      var sparePartsSearch = sparePartsSearchTask.Result;
      var productsSearch = productsSearchTask.Result;
      IsRefreshing = false;

      // A failed fetch leaves its list cleared, or null, instead of replacing it.
      if (string.IsNullOrEmpty(productsSearch.Error))
      {
        var productsViewModels = productsSearch.Results.Select(
          p => new ProductSearchItemViewModel(p, string.Empty, App, Context, itemTyp));
        ProductsList = new ObservableCollection<ProductSearchItemViewModel>(productsViewModels);
      }

      if (string.IsNullOrEmpty(sparePartsSearch.Error))
      {
        var sparePartsViewModels = sparePartsSearch.Results.Select(
          s => new SparePartsSearchItemViewModel(s, string.Empty, App, Context, itemTyp));
        SparePartsList = new ObservableCollection<SparePartsSearchItemViewModel>(sparePartsViewModels);
      }

      // Sets the error state from the current network access, or from a failed lookup, after the
      // lists are filled.
      UpdateHasError(Connectivity.NetworkAccess);
      // A products error takes precedence over a spare parts error. For example, products OK and
      // spare parts failing gives the spare parts error. A popover is created only if the
      // connectivity check has not already set an error.
      var searchError = string.IsNullOrEmpty(productsSearch.Error) ? sparePartsSearch.Error : productsSearch.Error;
      if (!HasError && !string.IsNullOrEmpty(searchError))
      {
        HasError = true;
        CreateErrorPopover(searchError, new AsyncCommand(ReloadCatalog));
      }
      // With no products but some spare parts, the page jumps to the spare parts tab. The setter
      // already recomputes visibility, so only the else branch needs the explicit call. For
      // example, 0 products and 5 spare parts selects tab 1.
      if (!(ProductsList?.Any() ?? false) && (SparePartsList?.Any() ?? false))
      {
        SelectedTabIndex = SparePartsTabIndex;
      }
      else
      {
        UpdateProductAndSparePartsListVisibility();
      }
    }

    private void UpdateProductAndSparePartsListVisibility()
    {
      // The tab bar is hidden for Series catalogs. A list is visible on its own tab while loading,
      // or while it has items.
      ShowProductsAndSparePartsTabBarControl = mCatalogType != CatalogType.Series;
      SparePartsListVisible = SelectedTabIndex == SparePartsTabIndex && (IsRefreshing || (SparePartsList?.Any() ?? false));
      ProductsListVisible = SelectedTabIndex == ProductsTabIndex && (IsRefreshing || (ProductsList?.Any() ?? false));
      // IsNoContentViewVisible has no setter, so its change is raised here whenever the tab or the
      // lists change.
      RaisePropertyChanged(nameof(IsNoContentViewVisible));
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The field is set to null after disposal so that later code does not reuse the disposed
        // source.
        mCategoriesFetchTaskTokenSource?.Dispose();
        mCategoriesFetchTaskTokenSource = null;
      }

      base.Dispose(disposing);
    }

    protected override void OnConnectivityChanged(ConnectivityChangedEventArgs connectivityChangedEventArgs)
    {
      base.OnConnectivityChanged(connectivityChangedEventArgs);

      // Any state other than full internet access puts back the no-connection popover before the
      // error state is updated.
      if (connectivityChangedEventArgs.NetworkAccess != NetworkAccess.Internet)
      {
        ErrorPopover = ErrorPopover.GetNoConnectionPopover();
      }

      UpdateHasError(connectivityChangedEventArgs.NetworkAccess);
    }

    protected override void OnHasErrorChanged(bool value)
    {
      base.OnHasErrorChanged(value);

      // These properties either depend on HasError or are shown alongside it, so bindings are told
      // to read them again.
      RaisePropertyChanged(nameof(IsCategoriesVisible));
      RaisePropertyChanged(nameof(SparePartsListVisible));
      RaisePropertyChanged(nameof(ShowProductsAndSparePartsTabBarControl));
      RaisePropertyChanged(nameof(ProductsListVisible));
      RaisePropertyChanged(nameof(SparePartsCellVisible));
      RaisePropertyChanged(nameof(DocumentsCellVisible));

      // reload the catalog (still having an error does not re-trigger the query in LoadCatalog)
      if (!value)
      {
        // Runs on a background task, as in the constructor, so the handler returns at once.
        Task.Run(async () => await ReloadCatalog());
      }
    }

    /// <summary>
    /// Depends on mCatalogType, which the constructor sets before LoadCatalog runs.
    /// </summary>
    private bool CanShowSparePartsCell(string categoryId)
    {
      // root and levelOne categories (like Sanitary core) contain only subcategories
      // and hence it does not make sense to search for spare parts in them
      if (categoryId == "ROC_374547")
      {
        return false;
      }

      if (CategoryIds.LevelOneCategories.Contains(categoryId))
      {
        return false;
      }

      else if (mCatalogType == CatalogType.Series)
      {
        return false;
      }

      return true;
    }

    private static bool HasDocuments(CategorySearchResult categorySearch)
    {
      // True only when the category has a non-null, non-empty Overviews list; a null search result
      // or category gives false.
      return categorySearch?.Category?.Overviews?.Any() == true;
    }
  }
}
