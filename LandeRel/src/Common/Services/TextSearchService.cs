/*
 * Runs the free-text catalog search for the current market, querying products and spare parts and
 * merging both into one TextSearchResult. Search picks a path from the term's shape: full article
 * numbers and ordinary terms use the fuzzy-aware path, while terms starting with three digits use
 * a sequential non-fuzzy search. The fuzzy-aware path follows the FuzzySearch app setting and
 * retries once with fuzzy on when a non-fuzzy search finds nothing. API failures come back as
 * NotFoundResult or GenericError results instead of exceptions.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Models.ImageRecognitionApi;
using LandeRel.Resources;
using Refit;

namespace LandeRel.Common.Services
{
    public class TextSearchService : ITextSearchService
    {
        private readonly IApiServices mApiServices;
        /// <summary>
        /// Matches any term beginning with three digits, e.g. "1234" or "123abc"; tested only after
        /// the full pattern fails.
        /// </summary>
        private static readonly Regex sIncompleteArticleNumberRegex = new Regex(@"^\d{3}", RegexOptions.Compiled);
        /// <summary>
        /// Full article number: ddd.ddd.XX.d with two uppercase letters or digits in the third
        /// group, or exactly five digits, e.g. "123.456.A1.7" or "12345".
        /// </summary>
        private static readonly Regex sArticleNumberRegex = new Regex(@"(^\d{3}\.\d{3}\.[A-Z\d]{2}\.\d$)|(^\d{5}$)", RegexOptions.Compiled);


        public TextSearchService(IApiServices apiServices)
        {
            mApiServices = apiServices;
        }

        public async Task<TextSearchResult> Search(string searchTerm, int? limit, int? offset)
        {
            // Checked first because every full number also begins with three digits and would
            // otherwise take the incomplete, non-fuzzy path.
            if (sArticleNumberRegex.IsMatch(searchTerm))
            {
                return await SearchProductsAndSpareParts(searchTerm, limit, offset);
            }
            else if (sIncompleteArticleNumberRegex.IsMatch(searchTerm))
            {
                return await SearchByIncompleteArticleNumber(searchTerm, limit, offset);
            }

            // Terms matching neither pattern, e.g. "drill" or "12", also take the fuzzy-aware
            // path.
            return await SearchProductsAndSpareParts(searchTerm, limit, offset);
        }

        private async Task<TextSearchResult> SearchProductsAndSpareParts(string searchTerm, int? limit, int? offset)
        {
            var fuzzySearch = AppSettings.FuzzySearch;

            var results = await SearchProductsAndSpareParts(searchTerm, limit, offset, fuzzySearch);

            // Retries only when the first search was non-fuzzy, reported no error and found
            // nothing; e.g. totals 0 and null trigger a second call with fuzzy on, whose result is
            // returned even if empty. A fuzzy or failed first search is returned as is.
            if (!fuzzySearch && string.IsNullOrEmpty(results.Error) && NothingFound(results))
            {
                return await SearchProductsAndSpareParts(searchTerm, limit, offset, true);
            }

            return results;
        }

        /// <summary>
        /// True when the result is marked not found or both totals add up to zero; a missing total
        /// counts as 0, so null totals with no NotFound flag also count as empty (the caller checks
        /// for an error first).
        /// </summary>
        private static bool NothingFound(TextSearchResult textSearchResult)
        {
            // Treats a missing total as 0.
            int GetTotal(int? total)
            {
                if (total != null)
                {
                    return total.Value;
                }

                return 0;
            }

            if (textSearchResult.NotFound)
            {
                return true;
            }

            // E.g. 0 products and null spare parts sum to 0, so nothing found; 3 and null sum to
            // 3, so found.
            return GetTotal(textSearchResult.TotalProducts) + GetTotal(textSearchResult.TotalSpareParts) == 0;
        }

        private async Task<TextSearchResult> SearchProductsAndSpareParts(string searchTerm, int? limit, int? offset, bool fuzzySearch)
        {
            try
            {
                //Beware: The sequence of the tasks is important because the eloquent test depends on it
                var productsTask = GetProductsAsync(searchTerm, limit, offset, fuzzySearch);

                // Both requests start before either is awaited, so they run concurrently; an
                // exception from either await lands in the catch blocks below.
                var sparePartsTask = GetSparePartsAsync(searchTerm, limit, offset, fuzzySearch);

                var products = await productsTask;
                var spareParts = await sparePartsTask;

                // Null-conditional access leaves the list, total and last-page flag null for a
                // call that returned null.
                return new TextSearchResult
                {
                    Products = products?.Results,
                    TotalProducts = products?.Total,
                    IsProductsLastPage = products?.Last,

                    SpareParts = spareParts?.Results,
                    TotalSpareParts = spareParts?.Total,
                    IsSparePartsLastPage = spareParts?.Last
                };
            }
            catch (ApiException e) when (e.StatusCode == HttpStatusCode.NotFound)
            {
                // A 404 from either request makes the whole result NotFound, even if the other
                // request had items.
                return TextSearchResult.NotFoundResult;
            }
            catch (Exception)
            {
                return TextSearchResult.GenericError();
            }
        }

        public async Task<TextSearchResult> SearchByArticleNumber(string articleNumber)
        {
            try
            {
                var product = await GetProductByArticleNumberAsync(articleNumber);

                // Wraps the product as a one-item last page; TotalSpareParts stays null, which
                // NothingFound counts as zero.
                return new TextSearchResult
                {
                    Products = new[] {product},
                    TotalProducts = 1,
                    IsProductsLastPage = true,

                    SpareParts = new SparePartDefinition[0],
                    IsSparePartsLastPage = true
                };
            }
            catch (ApiException e) when  (e.StatusCode == HttpStatusCode.NotFound )
            {
                // An unknown article number arrives as a 404 ApiException and maps to the
                // not-found result.
                return TextSearchResult.NotFoundResult;
            }
            catch (Exception)
            {
                return TextSearchResult.GenericError();
            }
        }

        /// <summary>
        /// Runs the two requests one after another with fuzzy forced off and no fallback retry; any
        /// exception, a 404 included, becomes GenericError instead of NotFoundResult.
        /// </summary>
        private async Task<TextSearchResult> SearchByIncompleteArticleNumber(string articleNumber, int? limit, int? offset)
        {
            try
            {
                var products = await GetProductsAsync(articleNumber, limit, offset, false);

                var spareParts = await GetSparePartsAsync(articleNumber, limit, offset, false);

                return new TextSearchResult
                {
                    Products = products.Results,
                    TotalProducts = products.Total,
                    IsProductsLastPage = products.Last,

                    SpareParts = spareParts.Results,
                    TotalSpareParts = spareParts.Total,
                    IsSparePartsLastPage = spareParts.Last
                };
            }
            catch (Exception)
            {
                return TextSearchResult.GenericError();
            }
        }

        private async Task<ProductSearch> GetProductsAsync(string searchTerm, int? limit, int? offset, bool fuzzySearch)
        {
            // Both search helpers build identical parameters and differ only in the endpoint they
            // call.
            var queryParams = new ProductSearchParams {SearchTerm = searchTerm, Limit = limit, Offset = offset, Fuzzy = fuzzySearch};

            // The market code is read at call time, so each search uses whichever market is
            // current then.
            return await mApiServices.GetCatalogApiClient().SearchProduct(MarketManager.CurrentMarketCode, queryParams);
        }

        private async Task<SparePartSearch> GetSparePartsAsync(string searchTerm, int? limit, int? offset, bool fuzzySearch)
        {
            var queryParams = new ProductSearchParams {SearchTerm = searchTerm, Limit = limit, Offset = offset, Fuzzy = fuzzySearch};

            return await mApiServices.GetCatalogApiClient().SearchSparePart(MarketManager.CurrentMarketCode, queryParams);
        }

        private async Task<ProductDefinition> GetProductByArticleNumberAsync(string articleNumber)
        {
            return await mApiServices.GetCatalogApiClient().GetProductByArticle(MarketManager.CurrentMarketCode, articleNumber);
        }
    }
}
