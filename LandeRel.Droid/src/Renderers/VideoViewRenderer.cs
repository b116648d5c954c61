/*
 * Hosts videos in a web view and tells the element when the page has loaded. It also ties screen
 * rotation to the window: any orientation is allowed while visible, and portrait is forced when
 * gone.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Webkit;
using LandeRel.Common.Views;
using LandeRel.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Xamarin.Forms.WebView;

[assembly: ExportRenderer(typeof(VideoView), typeof(VideoViewRenderer))]
namespace LandeRel.Droid.Renderers
{
	public class VideoViewRenderer : WebViewRenderer
	{
		public VideoViewRenderer(Context context) : base(context) { }

		protected override void OnElementChanged( ElementChangedEventArgs<WebView> e)
		{
			base.OnElementChanged(e);

			if (e.NewElement is VideoView videoView )
			{
				Control?.SetWebViewClient(new VideoClient(videoView));
			}	 
		}

		protected override void OnWindowVisibilityChanged(ViewStates visibility)
		{
			base.OnWindowVisibilityChanged(visibility);

			if (!(Context is Activity activity)) return;

			switch (visibility)
			{
				case ViewStates.Visible:
					{
						activity.RequestedOrientation = ScreenOrientation.Unspecified;
						break;
					}
				// Invisible is not handled, so the orientation stays as it was.
				case ViewStates.Gone:
					{
						activity.RequestedOrientation = ScreenOrientation.Portrait;
						break;
					}
			}
		}

		private sealed class VideoClient : WebViewClient
		{
			private readonly VideoView mVideoView;

			public VideoClient(VideoView videoView)
			{
				mVideoView = videoView;
			}

			public override void OnPageFinished(Android.Webkit.WebView view, string url)
			{
				base.OnPageFinished(view, url);

                // The callback is optional; nothing happens when the element has none set.
                mVideoView.OnVideoLoaded?.Invoke();
			}
		}
	}
}
