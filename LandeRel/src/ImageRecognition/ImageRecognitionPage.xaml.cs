/*
 * Forwards camera events from this page to its view model: a capture in progress sets a processing
 * status, and the finished capture's bytes go to SetImageBytes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Views;

namespace LandeRel.ImageRecognition
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageRecognitionPage : NavigationContentPage
    {
        public ImageRecognitionPage()
        {
            InitializeComponent();
        }

        private void OnMediaCaptured(object sender, MediaCapturedEventArgs e)
        {
            (BindingContext as ImageRecognitionViewModel)?.SetImageBytes(e.Data);
        }

        /// <summary>
        /// Both handlers do nothing unless BindingContext is an ImageRecognitionViewModel.
        /// </summary>
        private void OnMediaCapturing()
        {
            (BindingContext as ImageRecognitionViewModel)?.SetStatusProcessing();
        }
    }
}
