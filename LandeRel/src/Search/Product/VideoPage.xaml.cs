/*
 * Page that plays a product video through VideoPageViewModel. It hides the navigation bar and
 * status bar in landscape, and restores them in portrait and when the page disappears. It tells
 * the view model when the video view reports that loading has finished.
 */
using System;
using LandeRel.Common.Extensions;
using LandeRel.Common.Services;
using LandeRel.Common.Views;
using LandeRel.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace LandeRel.Search.Product
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VideoPage : BaseContentPage
	{
		private readonly VideoPageViewModel mViewModel;
		private DeviceOrientation mLastOrientation;
		
		public VideoPage(string youtubeLink, Common.Models.CatalogApi.Video video, string productName)
		{
			InitializeComponent();
			// BindingContext and mViewModel are the same instance, so the flag that OnVideoLoaded
			// sets reaches the bindings. The toolbar is filled from this view model, so it must
			// exist first.
			BindingContext = mViewModel = new VideoPageViewModel(Get<Common.Infrastructure.IApp>(), Get<Common.Infrastructure.IPageInteractionContext>(), youtubeLink, video, productName);

			mVideoView.OnVideoLoaded += OnVideoLoaded;
			SizeChanged += OnSizeChanged;

			ToolbarItems.AddMenuItems(mViewModel);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// Restores the status bar, so that leaving the page in landscape does not leave it
			// hidden for the next page.
			App.Current.Services.GetService<IDeviceOrientationService>().ShowStatusBar();
		}

		private void OnSizeChanged(object sender, EventArgs e)
		{
			var deviceOrientationService = App.Current.Services.GetService<IDeviceOrientationService>();

			var orientation = Device.Info.CurrentOrientation;
			// SizeChanged can fire several times without any rotation. Comparing with the last
			// orientation handled skips the repeated work. On the first call mLastOrientation
			// still holds the enum's default value.
			if (mLastOrientation == orientation) return;

			var isLandscape = orientation == DeviceOrientation.Landscape || orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight;

			NavigationPage.SetHasNavigationBar(this, !isLandscape);
			if (isLandscape)
			{
				deviceOrientationService.HideStatusBar();
			}
			else
			{
				deviceOrientationService.ShowStatusBar();
			}

			mLastOrientation = Device.Info.CurrentOrientation;
		}
		private void OnVideoLoaded()
		{
			mViewModel.IsVideoLoaded = true;
		}
	}
}
