/*
 * Shows one product's details as a stack of sections, built in code from the lists of a
 * ProductTabViewModel. When such a view model becomes the binding context, the view asks it to
 * refresh its data, then clears and refills each section's container with one child view per item.
 * The article table is built as a Grid on a worker thread and only then put into its scroll view,
 * while the other sections are built on the UI thread. Expand buttons swap one list in the view
 * model for the result of GetItemList and rebuild only that section. Every update method reads
 * mViewModel, so it must be set before any of them runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LandeRel.Common.Extensions;
using LandeRel.Common.Views;
using LandeRel.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Search.Product
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductTabView : StackLayout
    {
        /// <summary>
        /// Spacing in device-independent units. The horizontal value is both a bullet item's right
        /// margin and the amount taken off its width, so item plus margin fills the container: a
        /// 300-wide container gives 292 plus 8.
        /// </summary>
        private const int HorizontalItemSpacing = 8;
        private const int VerticalItemSpacing = 8;

        /// <summary>
        /// The view model on display. It stays null until a ProductTabViewModel arrives as binding
        /// context, and it is then read by every section builder and by the expand handler.
        /// </summary>
        private ProductTabViewModel mViewModel;
        /// <summary>
        /// Incremented once per UpdateArticlesAsync call. Each call keeps its own number so it can
        /// tell whether a newer call has started since.
        /// </summary>
        private int mArticlesUpdateCount;

        public ProductTabView()
        {
            InitializeComponent();
            // The named list views are assigned inside InitializeComponent, so their templates can
            // only be set after it returns.
            mApplicationPurposesListView.ItemTemplate = CreateBulletItemTemplate();
            mIntendedUseOverviewsListView.ItemTemplate = CreateDocumentItemTemplate();
        }

        /// <summary>
        /// Raised when the top button is clicked. Handlers get the clicked button as sender, not
        /// this view.
        /// </summary>
        public event EventHandler TopButtonClicked;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The identity check means that setting the same view model instance again does
            // neither refresh nor rebuild. A binding context of another type leaves the current
            // view model and the controls as they are.
            if (BindingContext is ProductTabViewModel viewModel && mViewModel != viewModel)
            {
                mViewModel = viewModel;
                // UpdateData is called before UpdateControls, which reads the view model's item
                // lists to build every section.
                mViewModel.UpdateData();

                UpdateControls();
            }
        }

        private void UpdateControls()
        {
            UpdateTechnicalData();
            UpdateCharacteristics();
            UpdateScopeOfDelivery();
            // UpdateArticlesAsync is async void and returns at its first await, so the sections
            // after it are built while the article table is still being assembled.
            UpdateArticlesAsync();
            UpdateAdditionalInfo();
            UpdateAccessories();
            UpdateCanBeCombinedWithItems();
        }

        private void UpdateTechnicalData()
        {
            // Each item's WidthRequest copies the container's Width once, at build time. It does
            // not follow later size changes unless the section is rebuilt.
            mTechnicalDataListView.Children.Clear();
            foreach (var item in mViewModel.TechnicalDataItems) {
                var itemView = new KeyValueItemView() {
                    BindingContext = item,
                    Margin = new Thickness(0, VerticalItemSpacing, 0, 0),
                    WidthRequest = mTechnicalDataListView.Width
                };
                mTechnicalDataListView.Children.Add(itemView);
            }
        }

        private void UpdateCharacteristics()
        {
            mCharacteristicsListView.Children.Clear();
            foreach (var item in mViewModel.CharacteristicsItems) {
                // Bullet items get a right margin and a width reduced by the same amount.
                var itemView = new BulletListItemView() {
                    BindingContext = item,
                    Margin = new Thickness(0, VerticalItemSpacing, HorizontalItemSpacing, 0),
                    WidthRequest = mCharacteristicsListView.Width - HorizontalItemSpacing
                };
                mCharacteristicsListView.Children.Add(itemView);
            }
        }

        private void UpdateScopeOfDelivery()
        {
            mScopeOfDeliveryListView.Children.Clear();
            foreach (var item in mViewModel.ScopeOfDeliveryItems) {
                var itemView = new BulletListItemView() {
                    BindingContext = item,
                    Margin = new Thickness(0, VerticalItemSpacing, HorizontalItemSpacing, 0),
                    WidthRequest = mScopeOfDeliveryListView.Width - HorizontalItemSpacing
                };
                mScopeOfDeliveryListView.Children.Add(itemView);
            }

            // Not-included items are rebuilt together with the included ones, using the same
            // layout.
            mNotIncludedScopeOfDeliveryListView.Children.Clear();
            foreach (var item in mViewModel.NotIncludedScopeOfDeliveryItems) {
                var itemView = new BulletListItemView() {
                    BindingContext = item,
                    Margin = new Thickness(0, VerticalItemSpacing, HorizontalItemSpacing, 0),
                    WidthRequest = mNotIncludedScopeOfDeliveryListView.Width - HorizontalItemSpacing
                };
                mNotIncludedScopeOfDeliveryListView.Children.Add(itemView);
            }
        }

        private void UpdateAdditionalInfo()
        {
            mAdditionalInfoListView.Children.Clear();

            // The top divider is added only when there is at least one item, so an empty list
            // leaves the container with no children. Negative margins equal to the container's
            // padding stretch the line across the padding to both edges: a left padding of 16
            // gives a left margin of -16.
            if (mViewModel.AdditionalInfoItems.Any()) {
                var lineView = new BoxView {
                    Color = LandeRel.Resources.Colors.SystemLightGray,
                    HeightRequest = 1,
                    Margin = new Thickness(
                        -mAdditionalInfoListView.Padding.Left,
                        0,
                        -mAdditionalInfoListView.Padding.Right,
                        0)
                };
                mAdditionalInfoListView.Children.Add(lineView);
            }

            foreach (var item in mViewModel.AdditionalInfoItems) {
                var itemView = new AdditionalInfoItemView() {
                    Text = item,
                    Margin = new Thickness(0, 16, 0, 0)
                };
                mAdditionalInfoListView.Children.Add(itemView);
            }
        }

        private void UpdateAccessories()
        {
            mAccessoryListView.Children.Clear();

            // ShowSeparator is true for every item but the last, so lines appear only between
            // items. With 3 items, indexes 0 and 1 show one and index 2 does not; a single item
            // shows none.
            for (var i = 0; i < mViewModel.AccessoryItems.Count; i++) {
                var viewModel = mViewModel.AccessoryItems[i];
                var view = new AccessoryItemView() {
                    BindingContext = viewModel,
                    VerticalOptions = LayoutOptions.Start,
                    ShowSeparator = i < mViewModel.AccessoryItems.Count - 1
                };
                mAccessoryListView.Children.Add(view);
            }
        }

        private void UpdateCanBeCombinedWithItems()
        {
            mCanBeCombinedWith.Children.Clear();

            // The count is read once and used both as the loop bound and for the last-item
            // separator test.
            var itemsCount = mViewModel.CanBeCombinedWithItems.Count;
            for (var i = 0; i < itemsCount; i++) {
                var viewModel = mViewModel.CanBeCombinedWithItems[i];
                var view = new AccessoryItemView() {
                    BindingContext = viewModel,
                    VerticalOptions = LayoutOptions.Start,
                    ShowSeparator = i < itemsCount - 1
                };
                mCanBeCombinedWith.Children.Add(view);
            }
        }

        /// <summary>
        /// Builds the whole article table inside Task.Run and swaps it into the scroll view in one
        /// step. DisableLayout stays set until the new content is assigned. IsArticleItemsLoading
        /// is true for the same span. Only the latest run assigns its table: an older one, whose
        /// article list a newer run has replaced, ends without a trace.
        /// </summary>
        private async void UpdateArticlesAsync()
        {
            // Pre-increment stores this run's number before any await, so a call made later always
            // holds a larger number.
            var articlesUpdateCount = ++mArticlesUpdateCount;
            mViewModel.IsArticleItemsLoading = true;
            mArticleScrollView.DisableLayout = true;

            Grid articleTableView;
            try {
                // The lambda reads mViewModel when it runs on the thread pool. The grid and its
                // children are created there and are not attached to the visual tree until the
                // assignment below.
                articleTableView = await Task.Run(() => {
                    var result = new Grid {
                        Style = (Style) Resources["SectionTableStyle"]
                    };

                    AddArticleTableColumns(result);
                    AddArticleTableRows(result);
                    AddHeaderBackground(result);
                    AddArticleNumberHeader(result);

                    for (var i = 0; i < mViewModel.ArticleAttributes.Count; i++) {
                        AddArticleHeaders(result, i);
                    }

                    // Row 1 is the separator under the header row.
                    AddSeparatorRow(result, 1);

                    for (var i = 0; i < mViewModel.ArticleItems.Count; i++) {
                        AddArticleValues(result, i);
                    }

                    return result;
                });
            } catch (Exception) when (articlesUpdateCount != mArticlesUpdateCount) {
                return;
            }

            // Execution resumes here after the await, and another call may have incremented the
            // counter while the table was being built, so the check is made again.
            if (articlesUpdateCount != mArticlesUpdateCount) {
                return;
            }

            // DisableLayout is cleared only after the new content is in place, so layout runs once
            // on the finished table.
            mArticleScrollView.Content = articleTableView;
            mArticleScrollView.DisableLayout = false;
            mViewModel.IsArticleItemsLoading = false;
        }

        private void AddArticleTableColumns(Grid articleTableView)
        {
            // Columns: 0 is the 60-wide image column, 1 the auto-sized article number, then one
            // auto column per attribute, and a final star column that takes the remaining width.
            // With 3 attributes there are 6 columns: the attributes sit in 2 to 4 and the filler
            // is 5.
            articleTableView.ColumnDefinitions = new ColumnDefinitionCollection {
                new ColumnDefinition {Width = new GridLength(60, GridUnitType.Absolute)},
                new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto)}
            };

            for (var i = 0; i < mViewModel.ArticleAttributes.Count; i++) {
                articleTableView.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto)});
            }

            articleTableView.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
        }

        private void AddArticleTableRows(Grid articleTableView)
        {
            // Row 0 is the header and row 1 its 1-unit separator. Each article adds a star row and
            // a separator row, so article i sits in row 2i+2 and its line in row 2i+3; 2 articles
            // give 6 rows.
            articleTableView.RowDefinitions = new RowDefinitionCollection {
                new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(1, GridUnitType.Absolute)}, // Separator
            };

            for (var i = 0; i < mViewModel.ArticleItems.Count; i++) {
                articleTableView.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Star)});
                articleTableView.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Absolute)}); // Separator
            }
        }

        private static void AddHeaderBackground(Grid articleTableView)
        {
            var background = new BoxView {
                BackgroundColor = LandeRel.Resources.Colors.WeltaviaExtraLightGray
            };
            articleTableView.Children.Add(background, 0, 0);
            // The span reads the column count, so the columns must already be defined, as they are
            // by the call order in UpdateArticlesAsync.
            Grid.SetColumnSpan(background, articleTableView.ColumnDefinitions.Count);
        }

        private static void AddArticleNumberHeader(Grid articleTableView)
        {
            var articleNumberHeaderView = new TableHeaderView {
                Text = Strings.ProductTabArticleNumberTitle
            };
            // Grid.Children.Add takes the view, then the column, then the row.
            articleTableView.Children.Add(articleNumberHeaderView, 1, 0); // 0: Image
        }

        private void AddArticleHeaders(Grid articleTableView, int attributeIndex)
        {
            var articleAttribute = mViewModel.ArticleAttributes[attributeIndex];
            var headerView = new TableHeaderView {
                Text = articleAttribute.Name
            };
            // Adding 2 skips the image and number columns, so attribute 0 goes in column 2.
            articleTableView.Children.Add(headerView, attributeIndex + 2, 0);
        }

        private void AddArticleValues(Grid articleTableView, int articleIndex)
        {
            // Each article takes a content row and a separator row after the two header rows:
            // article 0 goes in row 2, article 1 in row 4.
            var row = 2 * articleIndex + 2;
            var article = mViewModel.ArticleItems[articleIndex];
            string GetArticleAttributeValue(string key)
            {
                // Keys are matched with invariant culture, ignoring case, and the first match
                // wins. A missing key yields an empty string, so every attribute column still gets
                // a cell.
                var articleAttributeValue = article.AttributeValues.Where(
                    articleAttributeValue => articleAttributeValue.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase))
                    .FirstOrDefault();

                return articleAttributeValue != null ? articleAttributeValue.Value : string.Empty;
            }
            AddArticleImage(articleTableView, row, article); // 0
            AddArticleNumber(articleTableView, row, article); // 1

            for (var i = 0; i < mViewModel.ArticleAttributes.Count; i++) {
                // 2..n
                var valueView = new TableValueView {
                    Text = GetArticleAttributeValue(mViewModel.ArticleAttributes[i].Key)
                };
                articleTableView.Children.Add(valueView, i + 2, row);
            }

            AddSeparatorRow(articleTableView, row + 1);
        }

        private void AddArticleImage(Grid articleTableView, int row, Common.Models.CatalogApi.Article article)
        {
            // When the view model returns no path, no image is added and the cell in column 0
            // stays empty.
            var path = mViewModel.GetArticleImage(article);
            if (string.IsNullOrEmpty(path)) {
                return;
            }
            var image = new Image {
                Source = ImageSourceEx.FromPath(path),
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(16, 0, 8, 0)
            };
            articleTableView.Children.Add(image, 0, row);
        }

        private static void AddArticleNumber(Grid articleTableView, int row, Common.Models.CatalogApi.Article article)
        {
            var numberView = new TableValueView {
                Text = article.Key,
                Margin = new Thickness(0, 21),
            };
            articleTableView.Children.Add(numberView, 1, row);
        }

        private static void AddSeparatorRow(Grid articleTableView, int row)
        {
            // The line has no HeightRequest, so it fills the 1-unit-high separator row it is
            // placed in.
            var lineView = new BoxView {Color = LandeRel.Resources.Colors.SystemLightGray};
            articleTableView.Children.Add(lineView, 0, row);
            Grid.SetColumnSpan(lineView, articleTableView.ColumnDefinitions.Count);
        }

        private void OnTopButtonClicked(object sender, EventArgs e)
        {
            TopButtonClicked?.Invoke(sender, e);
        }

        private void OnExpandButtonClicked(object sender, EventArgs e)
        {
            // Only ExpandButtonView senders are handled; anything else is ignored.
            if (!(sender is ExpandButtonView expandButton)) {
                return;
            }

            // Each branch passes the button's Expanded state and the product's full list to
            // GetItemList, stores the result in the view model, and rebuilds only the matching
            // section.
            if (expandButton == mTechnicalDataExpandButton)
            {
                mViewModel.TechnicalDataItems = mViewModel.GetItemList(mTechnicalDataExpandButton.Expanded, mViewModel.Product.TechnicalDataList.List);
                UpdateTechnicalData();
            }
            else if (expandButton == mCharacteristicsExpandButton)
            {
                mViewModel.CharacteristicsItems = mViewModel.GetItemList(mCharacteristicsExpandButton.Expanded, mViewModel.Product.Characteristics.List);
                UpdateCharacteristics();
            }
            else if (expandButton == mScopeOfDeliveryExpandButton)
            {
                // Only the included list is replaced, but UpdateScopeOfDelivery also rebuilds the
                // not-included section from its current list.
                mViewModel.ScopeOfDeliveryItems = mViewModel.GetItemList(mScopeOfDeliveryExpandButton.Expanded, mViewModel.Product.ScopeOfDelivery.Included);
                UpdateScopeOfDelivery();
            }
            else if (expandButton == mArticleItemsExpandButton)
            {
                expandButton.Margin = new Thickness(0, 0, 16, 0);
                mViewModel.ArticleItems = mViewModel.GetItemList(mArticleItemsExpandButton.Expanded, mViewModel.Product.Articles.ArticlesList);
                // A click while a build is still running starts a newer run, and the older run's
                // table is then dropped by the counter check.
                UpdateArticlesAsync();
            }
            else if (expandButton == mAdditionalInfoItemsExpandButton)
            {
                // The query flattens the Items of every AdditionalInformation entry, in order,
                // into one deferred sequence that is passed to GetItemList.
                var additionalInformationList = from info in mViewModel.Product.AdditionalInformation.List
                    from item in info.Items
                    select item;
                mViewModel.AdditionalInfoItems = mViewModel.GetItemList(mAdditionalInfoItemsExpandButton.Expanded, additionalInformationList);
                UpdateAdditionalInfo();
            }
        }
    }
}
