/*
 * Keeps the four result tabs of a search in fixed slots 0 to 3 of one array: all results,
 * products, spare parts and know-how. Update clears every tab and then appends a page of results,
 * while Append alone adds a further page. Either way, product, spare part and know-how rows are
 * built from the same result, and the all tab is rebuilt from everything the other three tabs hold
 * so far. Know-how rows reuse the product list, keeping only products with documents in the
 * current language.
 */
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LandeRel.Search
{
    public class SearchResultsViewModel : BaseViewModel
    {
        private readonly TabSearchResults[] mSearchResults =
        {
            new TabSearchResults(), new TabSearchResults(), new TabSearchResults(), new TabSearchResults()
        };

        public SearchResultsViewModel(IApp app, IPageInteractionContext context) : base(app, context)
        {
        }

        public TabSearchResults AllResults
        {
            get => mSearchResults[0];
            private set => mSearchResults[0] = value;
        }

        private TabSearchResults ProductResults
        {
            get => mSearchResults[1];
            set => mSearchResults[1] = value;
        }

        private TabSearchResults SparePartsResults
        {
            get => mSearchResults[2];
            set => mSearchResults[2] = value;
        }

        private TabSearchResults KnowHowResults
        {
            get => mSearchResults[3];
            set => mSearchResults[3] = value;
        }

        /// <summary>
        /// An index outside 0 to 3 throws, and a null slot yields a new empty tab that is not
        /// stored.
        /// </summary>
        public TabSearchResults this[int tabIndex] => mSearchResults[tabIndex] ?? new TabSearchResults();

        public void Update(TextSearchResult searchResult, string text, SearchMode searchMode)
        {
            Clear();
            Append(searchResult, text, searchMode);

            // Only full-mode searches are logged; instant ones are not.
            if (searchMode == SearchMode.Full)
            {
                App.TrackEventAsync(AnalyticsKeys.SearchEventName,
                    new Dictionary<string, string>()
                        {
                        { AnalyticsKeys.SearchStringEventName, text}
                        }, true);
            }
        }

        public void Append(TextSearchResult searchResult, string text, SearchMode searchMode)
        {
            var products = searchResult.Products.Select(p => new ProductSearchItemViewModel(p, text, App, Context, ItemTyp.SearchItem))
                                        .ToList();

            var spareParts = searchResult.SpareParts.Select(sp => new SparePartsSearchItemViewModel(sp, text, App, Context, ItemTyp.SearchItem))
                                                    .ToList();

            var knowHow = searchResult.Products.Where(
                product =>
                {
                    if (product == null)
                    {
                        return false;
                    }

                    var documents = product.Documents?.LanguageFilteredList();

                    return documents?.Any() == true;
                }).Select(p => new KnowHowSearchItemViewModel(p, text, App, Context, ItemTyp.SearchItem)).ToList();

            // A product whose Documents is null gives null here, which is not false, so only null
            // products and products whose filtered list is empty are counted.
            var productsWithoutLanguageDocuments = searchResult.Products.Count(
                product =>
                {
                    if (product == null)
                    {
                        // Nehmen wir null als hat keine Documenten.
                        return true;
                    }

                    var documents = product.Documents?.LanguageFilteredList();

                    return documents?.Any() == false;
                });

            ProductResults.AddItems(products);
            ProductResults.Total = searchResult.TotalProducts.GetValueOrDefault();
            ProductResults.IsLastPage = searchResult.IsProductsLastPage;

            SparePartsResults.AddItems(spareParts);
            SparePartsResults.Total = searchResult.TotalSpareParts.GetValueOrDefault();
            SparePartsResults.IsLastPage = searchResult.IsSparePartsLastPage;

            KnowHowResults.AddItems(knowHow);
            // Estimates the know-how total as the overall product total minus the products on this
            // page without documents, floored at 0; e.g. 40 total and 6 such products give 34.
            KnowHowResults.Total = Math.Max(0, searchResult.TotalProducts.GetValueOrDefault() - productsWithoutLanguageDocuments);
            KnowHowResults.IsLastPage = searchResult.IsProductsLastPage;

            // AllResults is replaced by a new tab object on each call.
            AllResults = GetItemsForAllTab(searchMode);
        }

        private TabSearchResults GetItemsForAllTab(SearchMode searchMode)
        {
            const int limitForAllTab = 15;
            var allTabItems = new List<SearchItemViewModel>();

            // Each source becomes a stack of its rows in reverse, so popping yields them in their
            // original order; in instant mode only the first 5 of each are taken.
            var productResults = PrepareItems(ProductResults.Items);
            var sparePartsResults = PrepareItems(SparePartsResults.Items);
            var knowHowResults = PrepareItems(KnowHowResults.Items);

            Stack<SearchItemViewModel> PrepareItems(IEnumerable<SearchItemViewModel> results)
            {
                if (searchMode == SearchMode.Instant)
                {
                    results = results.Take(5);
                }

                return new Stack<SearchItemViewModel>(results.Reverse());
            }

            bool AddItems()
            {
                // Rechecked before each spare part and know-how pop, so in instant mode the 15-row
                // limit can stop partway through a round; full mode has no limit.
                var limitIsNotReached = searchMode != SearchMode.Instant || allTabItems.Count < limitForAllTab;
                var anyResultExists = productResults.Any() || sparePartsResults.Any() || knowHowResults.Any();

                return limitIsNotReached && anyResultExists;
            }

            // Takes one row from each source per round in the order product, spare part, know-how;
            // e.g. instant mode with 3 products, 5 spare parts and no know-how gives P S P S P S S
            // S.
            while (AddItems())
            {
                if (productResults.Any())
                {
                    allTabItems.Add(productResults.Pop());
                }

                if (sparePartsResults.Any()&& AddItems())
                {
                    allTabItems.Add(sparePartsResults.Pop());
                }
                
                if (knowHowResults.Any() && AddItems())
                {
                    allTabItems.Add(knowHowResults.Pop());
                }
            }

            // The total sums all three tab totals, and the all tab is on its last page only when
            // both the product and spare part tabs are, as know-how follows product paging.
            return new TabSearchResults(allTabItems) {
                Total = ProductResults.Total + SparePartsResults.Total + KnowHowResults.Total,
                IsLastPage = ProductResults.IsLastPage == true && SparePartsResults.IsLastPage == true
            };
        }

        public void Clear()
        {
            foreach (var tabSeachResults in mSearchResults)
            {
                tabSeachResults.Clear();
            }
        }
    }
}
