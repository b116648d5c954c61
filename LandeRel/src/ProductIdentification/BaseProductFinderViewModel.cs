/*
 * Abstract base for the view models of product finder steps. It keeps bindable header, title,
 * subtitle and previous-step state, and it ties an error flag to network access, using the
 * no-connection popover. Static helpers read values from loosely typed dictionaries by
 * case-insensitive key and join them onto a base path to build absolute image URLs. Opening an
 * item picks product or spare-part handling by id prefix, and opening an article runs a number
 * search and goes to the first hit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.MyStuff;
using LandeRel.Search.Product;
using LandeRel.SpareParts;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LandeRel.ProductIdentification
{
    public abstract class BaseProductFinderViewModel : BaseViewModel
    {
        private string mHeaderTitle = string.Empty;
        private string mPreviousStepText;
        private string mSubTitle;
        private string mTitle;
        private object mPreviousImageSource;

        public abstract ICommand ContinueCommand { get; }

        public string Title
        {
            // Title yields null whenever HeaderTitle is non-empty, so the two never show at once:
            // with HeaderTitle "X", Title is null even if mTitle is set.
            get => string.IsNullOrEmpty(HeaderTitle) ? mTitle : null;
            set => SetValue(ref mTitle, value);
        }

        public string HeaderTitle
        {
            get => mHeaderTitle;
            set
            {
                SetValue(ref mHeaderTitle, value);
                // Title's getter depends on HeaderTitle, so Title is re-announced here; without
                // this a bound Title would not hide or reappear when the header changes.
                RaisePropertyChanged(nameof(Title));
            }
        }

        public object PreviousImageSource
        {
            get => mPreviousImageSource;
            set => SetValue(ref mPreviousImageSource, value);
        }

        /// <summary>
        /// This depends on both PreviousStepText and HasError, so it is re-raised in the
        /// PreviousStepText setter and in OnHasErrorChanged.
        /// </summary>
        public bool ShowPreviousStepText => !string.IsNullOrEmpty(PreviousStepText) && !HasError;

        public string PreviousStepText
        {
            get => mPreviousStepText;
            set
            {
                SetValue(ref mPreviousStepText, value);
                RaisePropertyChanged(nameof(ShowPreviousStepText));
            }
        }

        public string SubTitle
        {
            get => mSubTitle;
            set => SetValue(ref mSubTitle, value);
        }

        public ICommand CloseCommand => new Command(Close);

        protected BaseProductFinderViewModel(IApp app, IPageInteractionContext context) : base(app, context)
        {
            // The popover is assigned first and the starting error state comes from the current
            // network access; later changes arrive through OnConnectivityChanged.
            ErrorPopover = ErrorPopover.GetNoConnectionPopover();
            UpdateHasError(Connectivity.NetworkAccess);
        }

        protected override void OnConnectivityChanged(ConnectivityChangedEventArgs connectivityChangedEventArgs)
        {
            base.OnConnectivityChanged(connectivityChangedEventArgs);
            UpdateHasError(connectivityChangedEventArgs.NetworkAccess);
        }

        protected override void OnHasErrorChanged(bool value)
        {
            base.OnHasErrorChanged(value);
            RaisePropertyChanged(nameof(ShowPreviousStepText));
        }

        protected IList<string> GetImages(Dictionary<string, object> data, string baseImagePath)
        {
            var imageUrls = new List<string>();

            foreach (var value in GetValues(data, "images"))
            {
                // Each entry is turned to text, split on ':' with empty pieces dropped, and only
                // the last piece is kept, stripped of quotes and trimmed: the text "file": "a.png"
                // gives a.png.
                var image = value.ToString().Split(new[] {':'}, StringSplitOptions.RemoveEmptyEntries)
                    ?.LastOrDefault()
                    ?.Replace("\"", string.Empty)
                    .Trim();

                // Entries that leave nothing after the split are skipped, so no bare base-path URL
                // is added.
                if (string.IsNullOrEmpty(image))
                {
                    continue;
                }

                imageUrls.Add(UrlCombine(baseImagePath, image));
            }

            return imageUrls;
        }

        protected static string GetImageSource(Dictionary<string, object> data, string key, string baseImagePath)
        {
            var imageUrl = GetValue(data, key);

            // A missing key, a null value or an empty string all give null instead of a URL.
            return string.IsNullOrEmpty(imageUrl) ? null : UrlCombine(baseImagePath, imageUrl);
        }

        protected static string UrlCombine(params string[] paths)
        {
            Uri fullPath = new Uri(paths.First());
            foreach (var path in paths.Skip(1))
            {
                fullPath = new Uri(fullPath, path);
            }

            return fullPath.AbsoluteUri;
        }

        protected bool GetBooleanValue(Dictionary<string, object> data, string key)
        {
            var stringValue = GetValue(data, key);

            if (string.IsNullOrEmpty(stringValue))
            {
                return false;
            }

            // If parsing fails, result stays false, so only "true" in any letter case returns
            // true.
            bool.TryParse(stringValue, out var result);

            return result;
        }

        /// <summary>
        /// The first key that matches the given key, ignoring case under the current culture, wins.
        /// Null data, a missing key or a null value give an empty list. Any other value is cast to
        /// an object sequence.
        /// </summary>
        public static IEnumerable<object> GetValues(Dictionary<string, object> data, string key)
        {
            if (data == null)
            {
                return new List<string>();
            }

            foreach (var entry in data)
            {
                if (string.Equals(entry.Key, key, StringComparison.CurrentCultureIgnoreCase))
                {
                    return entry.Value == null ? new List<string>() : (IEnumerable<object>) entry.Value;
                }
            }

            return new List<string>();
        }

        /// <summary>
        /// This does the same lookup as GetValues, but returns the value's ToString, or null for
        /// null data, a missing key or a null value.
        /// </summary>
        public static string GetValue(Dictionary<string, object> data, string key)
        {
            if (data == null)
            {
                return null;
            }

            foreach (var entry in data)
            {
                if (string.Equals(entry.Key, key, StringComparison.CurrentCultureIgnoreCase))
                {
                    return entry.Value?.ToString();
                }
            }

            return null;
        }

        protected static string GetName(Dictionary<string, object> data)
        {
            return GetValue(data, "name");
        }

        protected virtual async Task AsyncOpenItem(ProductFinderSparePartViewModel productFinderSparePartViewModel)
        {
            var sparePartId = productFinderSparePartViewModel.SparePartId;

            // Ids starting with "pro" in any letter case open as a product, and all others open as
            // spare parts.
            if (sparePartId.StartsWith("pro", StringComparison.InvariantCultureIgnoreCase))
            {
                await AsyncOpenProduct(sparePartId);
            }
            else
            {
                await AsyncOpenSpareParts(sparePartId);
            }
        }

        protected async Task AsyncOpenArticle(string articleNr)
        {
            try
            {
                var searchResult = await App.Services.GetService<Common.Services.ITextSearchService>()
                    .SearchByArticleNumber(articleNr);

                if (searchResult == null)
                {
                    return;
                }

                // Spare parts take precedence over products, and only the first hit of either list
                // is opened.
                if (searchResult.SpareParts.Any())
                {
                    var firstSparePart = searchResult.SpareParts.First();

                    await NavigateToPageAsync(new SparePartsPage(firstSparePart), true);

                    return;
                }

                if (searchResult.Products.Any())
                {
                    var firstProduct = searchResult.Products.First();

                    await NavigateToPageAsync(new ProductPage(firstProduct), true);
                }
            }
            catch
            {
                // ignored
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The reference to the previous image is dropped only on explicit disposal, before
                // the base class cleans up.
                mPreviousImageSource = null;
            }

            base.Dispose(disposing);
        }
    }
}
