using System;
using System.Threading.Tasks;
using LandeRel.Common.Models;
using LandeRel.Common.Services;
using LandeRel.Resources;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace LandeRel.Common.Views
{
    /// <summary>
    /// Modal barcode scanner: a photo from the camera is decoded, the code is looked up through
    /// IEanSearchService, and the result completes the task the page was created with. Closing the
    /// page completes it as cancelled; the caller removes the page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeScannerPage : ContentPage
    {
        private readonly TaskCompletionSource<EanSearchResult> mTaskCompletionSource;

        public BarcodeScannerPage(TaskCompletionSource<EanSearchResult> taskCompletionSource)
        {
            mTaskCompletionSource = taskCompletionSource;
            InitializeComponent();
            SetStatus(Strings.BarcodeSearchScanningStatusInfo, Strings.BarcodeSearchScanningStatusInfoDescription);
        }

        /// <summary>
        /// Returns the text of the first barcode found in the encoded image, or null when the
        /// image cannot be read or shows no barcode.
        /// </summary>
        internal static string DecodeBarcode(byte[] imageBytes)
        {
            if (imageBytes == null)
            {
                return null;
            }

            using (var data = SKData.CreateCopy(imageBytes))
            using (var codec = SKCodec.Create(data))
            using (var bitmap = codec == null ? null : SKBitmap.Decode(codec))
            using (var pixels = bitmap?.Copy(SKColorType.Bgra8888))
            {
                if (pixels == null)
                {
                    return null;
                }

                var luminanceSource = new RGBLuminanceSource(pixels.Bytes, pixels.Width, pixels.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
                var reader = new BarcodeReaderGeneric { AutoRotate = true };
                reader.Options.TryHarder = true;
                return reader.Decode(luminanceSource)?.Text;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            Cancel();
            return true;
        }

        private void OnMediaCapturing()
        {
            Device.BeginInvokeOnMainThread(() => SetStatus(Strings.BarcodeSearchScanningStatusSearching, string.Empty));
        }

        /// <summary>
        /// The capture may arrive on the camera thread; decoding runs in the background and the
        /// search on the main thread.
        /// </summary>
        private async void OnMediaCaptured(object sender, MediaCapturedEventArgs e)
        {
            var code = await Task.Run(() => DecodeBarcode(e.Data));
            await Device.InvokeOnMainThreadAsync(() => SearchAsync(code));
        }

        private async Task SearchAsync(string code)
        {
            // Without a code the user can take the next photo.
            if (string.IsNullOrEmpty(code))
            {
                SetStatus(Strings.BarcodeSearchScanningStatusInfo, Strings.BarcodeSearchScanningStatusInfoDescription);
                return;
            }

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                SetStatus(Strings.BarcodeSearchNoInternetConnection, string.Empty);
                return;
            }

            SetStatus(Strings.BarcodeSearchScanningStatusSearching, code);
            var result = await App.Current.Services.GetService<IEanSearchService>().SearchEan(code);
            mTaskCompletionSource.TrySetResult(result);
        }

        private void OnCloseTapped(object sender, EventArgs e)
        {
            Cancel();
        }

        private void Cancel()
        {
            mTaskCompletionSource.TrySetResult(new EanSearchResult { Cancelled = true });
        }

        private void SetStatus(string status, string description)
        {
            mStatusLabel.Text = status;
            mDescriptionLabel.Text = description;
        }
    }
}
