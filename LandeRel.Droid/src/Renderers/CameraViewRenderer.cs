/*
 * Connects the shared camera view to a native camera control. When an element arrives, the
 * renderer opens or reopens the native camera and copies its flash state to the element. It also
 * installs commands for taking photos and switching the flash. It watches the element so that
 * hiding it closes the camera and showing it reopens it. Captured photos come back through native
 * events, are prepared with the cached quality level and raised on the element.
 */
using System.ComponentModel;
using Android.Content;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Services;
using LandeRel.Common.Views;
using LandeRel.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CameraView), typeof(CameraViewRenderer))]
namespace LandeRel.Droid.Renderers
{
    public class CameraViewRenderer : ViewRenderer<CameraView, NativeViews.CameraView>
    {
        private NativeViews.CameraView mNativeCameraView;
        /// <summary>
        /// Kept in step through OnPropertyChanged and used when a captured photo arrives.
        /// </summary>
        private QualityLevel mImageQualityLevel;
        private bool mDisposed;

        public CameraViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CameraView> e)
        {
            base.OnElementChanged(e);

            // Closed before switching elements so a camera opened for the old element is not left
            // running.
            CloseCamera();

            if (e.OldElement != null)
            {
                e.OldElement.PropertyChanged -= OnPropertyChanged;
            }

            if (!(e.NewElement is CameraView cameraView)) return;

            mImageQualityLevel = cameraView.ImageQualityLevel;

            InitCamera(cameraView);

            cameraView.PropertyChanged += OnPropertyChanged;
        }

        private void InitCamera(CameraView cameraView)
        {
            if (cameraView == null) return;

            // The native view is created and hooked to events once. Later calls on the same
            // renderer only reopen the camera, so events are never subscribed twice.
            if (mNativeCameraView == null)
            {
                mNativeCameraView = new NativeViews.CameraView(Context);
                mNativeCameraView.InitCamera(cameraView.Camera);

                SetNativeControl(mNativeCameraView);

                mNativeCameraView.PhotoCaptured += OnPhoto;
                mNativeCameraView.PhotoCapturing += OnPhotoCapturing;
            }
            else
            {
                mNativeCameraView.ReOpenCamera();
            }

            cameraView.FlashAvailable = mNativeCameraView.FlashAvailable;
            cameraView.FlashMode = mNativeCameraView.FlashMode;

            // Both commands go through the renderer's field, so they act on whichever native view
            // it holds when invoked.
            cameraView.TakePhotoCommand = new Command(() =>
            {
				mNativeCameraView.TakePhoto();
			});

            cameraView.ChangeFlashModeCommand = new Command(() =>
            {
                // Flash toggles only between on and off: Off goes to On, while On, Torch, Auto or
                // any other value go to Off. The element's mode is then read back from the native
                // view, so it reflects what the camera actually holds.
                switch (cameraView.FlashMode)
                {
                    case CameraFlashMode.Off:
                        {
                            mNativeCameraView.SetFlashMode(CameraFlashMode.On);

                            break;
                        }
					case CameraFlashMode.On:
						{
                            mNativeCameraView.SetFlashMode(CameraFlashMode.Off);

							break;
						}
					case CameraFlashMode.Torch:
						{
							mNativeCameraView.SetFlashMode(CameraFlashMode.Off);

							break;
						}
					case CameraFlashMode.Auto:
		                {
                            mNativeCameraView.SetFlashMode(CameraFlashMode.Off);

			                break;
		                }
		                default: 
                {
                    mNativeCameraView.SetFlashMode(CameraFlashMode.Off);

                    break;
                }
                }

                cameraView.FlashMode = mNativeCameraView.FlashMode;
            });
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName)
            {
                // Showing the element reopens the camera only when it has a binding context and
                // the camera is missing or closed; an open camera is left as is.
                if (Element.BindingContext != null && Element.IsVisible)
                {
                    if (mNativeCameraView == null || (mNativeCameraView?.CameraClosed ?? false))
                    {
                        InitCamera(Element);
                        return;
                    }
                }

                if (Element.IsVisible == false)
                {
                    CloseCamera();
                    return;
                }
            }
            else if (e.PropertyName == CameraView.ImageQualityLevelProperty.PropertyName)
            {
                mImageQualityLevel = Element.ImageQualityLevel;
            }
        }

        private void CloseCamera()
        {
            // Does nothing when no native view exists or it is already closed, so it can be called
            // more than once.
            if (mNativeCameraView == null || mNativeCameraView.CameraClosed) return;

            mNativeCameraView.CloseCamera();
        }

        private void OnPhotoCapturing()
        {
            Element?.RaiseMediaCapturing();
        }

        private void OnPhoto(object sender, NativeViews.CameraView.PhotoCapturedEventArgs photoCapturedEventArgs)
        {
            // The fixed 90 and the cached quality level are passed to ImageHelper.PrepareBitmap
            // along with the native image size and bytes.
            var imageBytes = ImageHelper.PrepareBitmap(photoCapturedEventArgs.ImageSize, photoCapturedEventArgs.ImageBytes, 90, mImageQualityLevel);

            Element?.RaiseMediaCaptured(new MediaCapturedEventArgs(imageBytes));
        }

        protected override void Dispose(bool disposing)
        {
            // Runs once: it unsubscribes from element and native events, closes the camera and
            // drops the native view before the base disposes.
            if (disposing && !mDisposed)
            {
                mDisposed = true;

                if (Element != null)
                {
                    Element.PropertyChanged -= OnPropertyChanged;
                }

                if (mNativeCameraView != null)
                {
                    mNativeCameraView.PhotoCaptured -= OnPhoto;
                    mNativeCameraView.PhotoCapturing -= OnPhotoCapturing;
                }

                CloseCamera();

                mNativeCameraView = null;
            }

            base.Dispose(disposing);
        }
    }
}
