/*
 * Turns one ProductDefinition into bindable lists for a product detail tab. UpdateData copies each
 * section of the product into its list property: technical data, characteristics, included scope
 * of delivery, articles and additional info are cut to the first CollapseLimit entries, and the
 * other sections are taken whole. Accessories, combinable items and intended-use overviews are
 * wrapped in their own view models, with image paths resolved through the bookmark service and the
 * bookmark item, if one was given. Application purposes are never stored; they are recomputed from
 * the expansion flag on each read.
 */
using System.Collections.Generic;
using System.Linq;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Services;
using LandeRel.MyStuff;

namespace LandeRel.Search.Product
{
  public sealed class ProductTabViewModel : BaseViewModel
  {
    /// <summary>
    /// Set only by the bookmark constructor, so it stays null when the view model is built from a
    /// bare product; it is passed on to every image path lookup.
    /// </summary>
    private readonly BookmarkItem<ProductDefinition> mBookmarkItem;
    private IList<AccessoryViewModel> mAccessoryItems;
    private IList<string> mAdditionalInfoItems;

    private IList<ArticleAttribute> mArticleAttributes;

    private IList<Article> mArticleItems;
    private IBookmarkService mBookmarkService;

    private IList<CanBeCombinedWithItemViewModel> mCanBeCombinedWithItems;

    private IList<Characteristic> mCharacteristicsItems;
    internal readonly ProductDefinition Product;
    /// <summary>
    /// Number of entries shown while a section is collapsed; a section with 4 entries is
    /// expandable, one with 3 is not.
    /// </summary>
    private const int CollapseLimit = 3;

    private IList<IntendedUseOverviewViewModel> mIntendedUseOverviewViewModels;
    private bool mIsApplicationPurposesExpanded;

    private bool mIsArticleItemsLoading;
    private bool mIsIntendedUseOverviewsVisible;

    private IList<ScopeOfDelivery> mNotIncludedScopeOfDeliveryItems;
    private IList<ScopeOfDelivery> mScopeOfDeliveryItems;

    private IList<TechnicalDataItem> mTechnicalDataItems;

    /// <summary>
    /// Chains to the product constructor with the bookmark's saved product, then keeps the bookmark
    /// item for image lookups.
    /// </summary>
    public ProductTabViewModel(IApp app, IPageInteractionContext context,
      BookmarkItem<ProductDefinition> bookmarkItem) : this(app, context, bookmarkItem.SaveItem)
    {
      mBookmarkItem = bookmarkItem;
    }

    public ProductTabViewModel(IApp app, IPageInteractionContext context,
      ProductDefinition product) : base(app, context)
    {
      Product = product;
    }

    /// <summary>
    /// Resolved from the service container on first use rather than at construction, then cached in
    /// the field.
    /// </summary>
    private IBookmarkService BookmarkService =>
      mBookmarkService ?? (mBookmarkService = App.Services.GetService<IBookmarkService>());

    /// <summary>
    /// The Is...Expandable properties count the product's full source list, not the truncated list
    /// property, so they stay correct after truncation.
    /// </summary>
    public bool IsTechnicalDataExpandable => Product.TechnicalDataList.List.Count > CollapseLimit;

    public IList<TechnicalDataItem> TechnicalDataItems
    {
      get => mTechnicalDataItems;
      set => SetValue(ref mTechnicalDataItems, value);
    }

    public bool IsApplicationPurposesExpandable => Product.ApplicationPurposes.List.Count > CollapseLimit;

    public bool IsApplicationPurposesExpanded
    {
      get => mIsApplicationPurposesExpanded;
      set
      {
        // ApplicationPurposeItems and IsIntendedUseOverviewsVisible are both computed from this
        // flag, so bindings must be told explicitly to re-read them.
        SetValue(ref mIsApplicationPurposesExpanded, value);

        RaisePropertyChanged(nameof(ApplicationPurposeItems));
        RaisePropertyChanged(nameof(IsIntendedUseOverviewsVisible));
      }
    }

    public IList<ApplicationPurpose> ApplicationPurposeItems =>
      GetItemList(IsApplicationPurposesExpanded, Product.ApplicationPurposes.List);

    public bool IsIntendedUseOverviewsVisible
    {
      // With 3 or fewer purposes the overviews are always visible; with more they appear only once
      // the purposes are expanded.
      get => !IsApplicationPurposesExpandable ? true : IsApplicationPurposesExpanded;
      set => SetValue(ref mIsIntendedUseOverviewsVisible, value);
    }

    public IList<IntendedUseOverviewViewModel> IntendedUseOverviews
    {
      get => mIntendedUseOverviewViewModels;
      set => SetValue(ref mIntendedUseOverviewViewModels, value);
    }
    
    public bool IsCharacteristicsExpandable => Product.Characteristics.List.Count > CollapseLimit;

    public IList<Characteristic> CharacteristicsItems
    {
      get => mCharacteristicsItems;
      set => SetValue(ref mCharacteristicsItems, value);
    }

    public bool IsScopeOfDeliveryExpandable => Product.ScopeOfDelivery.Included.Count > CollapseLimit;

    public IList<ScopeOfDelivery> ScopeOfDeliveryItems
    {
      get => mScopeOfDeliveryItems;
      set => SetValue(ref mScopeOfDeliveryItems, value);
    }

    public IList<ScopeOfDelivery> NotIncludedScopeOfDeliveryItems
    {
      get => mNotIncludedScopeOfDeliveryItems;
      set => SetValue(ref mNotIncludedScopeOfDeliveryItems, value);
    }

    public IList<ArticleAttribute> ArticleAttributes
    {
      get => mArticleAttributes;
      set => SetValue(ref mArticleAttributes, value);
    }

    public bool IsArticleItemsExpandable => Product.Articles.ArticlesList.Count > CollapseLimit;

    public IList<Article> ArticleItems
    {
      get => mArticleItems;
      set => SetValue(ref mArticleItems, value);
    }

    public bool IsArticleItemsLoading
    {
      get => mIsArticleItemsLoading;
      set => SetValue(ref mIsArticleItemsLoading, value);
    }

    public IList<AccessoryViewModel> AccessoryItems
    {
      get => mAccessoryItems;
      set => SetValue(ref mAccessoryItems, value);
    }

    /// <summary>
    /// Counts items flattened across all additional-information groups, so groups of 2 and 2 give
    /// 4, which is expandable.
    /// </summary>
    public bool IsAdditionalInfoItemsExpandable => Product.AdditionalInformation.List.SelectMany(info => info.Items).Count() > CollapseLimit;

    public IList<string> AdditionalInfoItems
    {
      get => mAdditionalInfoItems;
      set => SetValue(ref mAdditionalInfoItems, value);
    }

    public IList<CanBeCombinedWithItemViewModel> CanBeCombinedWithItems
    {
      get => mCanBeCombinedWithItems;
      set => SetValue(ref mCanBeCombinedWithItems, value);
    }

    /// <summary>
    /// Must be called before the list properties are bound; until then they are null. A missing
    /// section yields an empty list, not null.
    /// </summary>
    public void UpdateData()
    {
      TechnicalDataItems = ToCollapsedList(Product?.TechnicalDataList?.List, CollapseLimit);

      CharacteristicsItems = ToCollapsedList(Product?.Characteristics?.List, CollapseLimit);

      ScopeOfDeliveryItems = ToCollapsedList(Product?.ScopeOfDelivery?.Included, CollapseLimit);

      // No limit is passed, so the default of -1 keeps the whole list.
      NotIncludedScopeOfDeliveryItems = ToCollapsedList(Product?.ScopeOfDelivery?.NotIncluded);

      ArticleAttributes = ToCollapsedList(Product?.Articles?.AttributesList);

      ArticleItems = ToCollapsedList(Product?.Articles?.ArticlesList, CollapseLimit);

      // Select is lazy, so the item view models and their image lookups are created only when
      // ToCollapsedList materialises the list.
      AccessoryItems = ToCollapsedList(Product?.Accessories?.List?.Select(accessory =>
        new AccessoryViewModel(App, Context, accessory, GetAccessoryImage(accessory))));

      AdditionalInfoItems =
        ToCollapsedList(Product?.AdditionalInformation?.List?.SelectMany(info => info.Items), CollapseLimit);

      CanBeCombinedWithItems =
        ToCollapsedList(Product?.CanBeCombinedWith?.List?.Select(canBeCombinedWithItem =>
          new CanBeCombinedWithItemViewModel(App, Context, canBeCombinedWithItem,
            GetCanBeCombinedWithItemImage(canBeCombinedWithItem))));

      IntendedUseOverviews =
        ToCollapsedList(Product?.IntendedUseOverviews?.List?.Select(intendedUseOverview =>
          new IntendedUseOverviewViewModel(App, Context, intendedUseOverview)));
    }

    /// <summary>
    /// Returns the whole list when expanded, otherwise the first CollapseLimit entries; 5 collapsed
    /// purposes give 3.
    /// </summary>
    public IList<T> GetItemList<T>(bool expanded, IEnumerable<T> list)
    {
      return expanded ? list.ToList() : list.Take(CollapseLimit).ToList();
    }

    internal string GetArticleImage(Article article)
    {
      return GetImagePath(article.Gallery?.GetSmallPrimaryImagePath());
    }

    private string GetAccessoryImage(Accessory accessory)
    {
      return GetImagePath(accessory.Gallery?.GetSmallPrimaryImagePath());
    }

    private string GetCanBeCombinedWithItemImage(CanBeCombinedWithItem canBeCombinedWithItem)
    {
      return GetImagePath(canBeCombinedWithItem.Gallery?.GetSmallPrimaryImagePath());
    }

    /// <summary>
    /// Delegates to the bookmark service's saved product items, handing over the bookmark item and
    /// the gallery path; either may be null.
    /// </summary>
    private string GetImagePath(string imageUri)
    {
      return BookmarkService.ProductSaveItems.GetImagePath(mBookmarkItem, imageUri);
    }

    /// <summary>
    /// A null source gives an empty list. A limit of -1 means no limit, and a limit above the count
    /// returns every entry.
    /// </summary>
    internal static IList<T> ToCollapsedList<T>(IEnumerable<T> list, int listLimit = -1)
    {
      if (list == null)
      {
        return new List<T>();
      }

      return listLimit == -1 ? list.ToList() : list.Take(listLimit).ToList();
    }
  }
}
