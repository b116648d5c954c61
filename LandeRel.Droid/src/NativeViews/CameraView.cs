/*
 * Hosts a camera preview on a texture view and runs the Camera2 steps that take a JPEG still.
 * InitCamera picks the camera and reads its flash and hardware level; when the texture surface
 * appears, OpenCamera sizes the outputs and opens the device, and StartPreview builds a session
 * over the preview surface and a JPEG ImageReader with a repeating preview request. TakePhoto
 * moves a state field through focus lock, optional exposure precapture and a timed wait, each step
 * advanced by capture results arriving in OnCaptureResult on a background handler thread. The
 * still capture then restarts the preview, and the reader's bytes are raised through
 * PhotoCaptured.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.Hardware.Camera2.Params;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Java.Lang;
using Java.Nio;
using Java.Util;
using LandeRel.Common.Infrastructure;
using LandeRel.Droid.Listeners;
using System;
using System.Collections.Generic;
using CameraCaptureStateListener = LandeRel.Droid.Listeners.CameraCaptureStateListener;
using Math = System.Math;
using Object = Java.Lang.Object;
using Orientation = Android.Content.Res.Orientation;

namespace LandeRel.Droid.NativeViews
{
    public sealed class CameraView : ViewGroup, TextureView.ISurfaceTextureListener
    {
        /// <summary>
        /// Carries a captured photo's bytes, which are null when reading the image failed, together
        /// with the preview size current at capture time rather than the JPEG reader's size.
        /// </summary>
        public class PhotoCapturedEventArgs : EventArgs
        {
            public Size ImageSize { get; }
            public byte[] ImageBytes { get; }

            public PhotoCapturedEventArgs(Size imageSize, byte[] bytes)
            {
                ImageSize = imageSize;
                ImageBytes = bytes;
            }
        }

        /// <summary>
        /// Orders camera sizes by pixel count for the Java Collections.Max and Min calls; the
        /// public overload only casts the Java objects to Size.
        /// </summary>
        private sealed class CompareSizesByArea : Object, Java.Util.IComparator
        {
            public int Compare(Object firstObject, Object secondObject)
            {
                return Compare((Size)firstObject, (Size)secondObject);
            }

            private static int Compare(Size firstSize, Size secondSize)
            {
                // Area is computed in long so large sizes cannot overflow int, and Signum reduces
                // the difference to -1, 0 or 1; 1920x1080 against 1280x720 gives 2073600 - 921600
                // > 0, so 1.
                return Long.Signum(firstSize.Width * (long)firstSize.Height - (long)secondSize.Width * secondSize.Height);
            }
        }

        private enum CameraState
        {
            /// <summary>
            /// Preview is the resting state; TakePhoto moves to WaitingForLock, which goes to
            /// PreCaptureTimeout either directly or through WaitingPreCapture and
            /// WaitingNonPreCapture; after the wait, CapturePicture sends the still on the next
            /// result, and PictureTaken holds until UnlockFocus returns to Preview.
            /// </summary>
            Preview, WaitingForLock, WaitingPreCapture, WaitingNonPreCapture, PreCaptureTimeout, CapturePicture, PictureTaken
        }

        /// <summary>
        /// Display rotation to degrees, used by GetOrientation; each constructor refills it with
        /// the same four entries.
        /// </summary>
        private static readonly SparseIntArray sOrientations = new SparseIntArray();
        private readonly CameraStateListener mCameraStateListener;
        private readonly CameraTextureView mCameraTextureView;
        private readonly Context mContext;
        private readonly IWindowManager mWindowManager;
        private CameraCaptureSession mCameraCaptureSession;
        private CameraDevice mCameraDevice;
        private CameraFlashMode mCameraFlashMode = CameraFlashMode.Off;
        private CameraManager mCameraManager;
        private CaptureRequest.Builder mPreviewRequestBuilder;
        private CaptureRequest.Builder mStillCaptureRequestBuilder;
        private ImageReader mImageReader;
        /// <summary>
        /// Receives every preview and trigger capture result and routes it to OnCaptureResult,
        /// which drives the photo sequence.
        /// </summary>
        private readonly CameraCaptureListener mCameraCaptureListener;
        /// <summary>
        /// Upper bounds for the preview stream size, applied after the display size in
        /// ChooseOptimalSize.
        /// </summary>
        private static readonly int MAX_PREVIEW_WIDTH = 1920;
        private static readonly int MAX_PREVIEW_HEIGHT = 1080;
        private bool mFlashSupported;
        /// <summary>
        /// Chosen by ChooseOptimalSize during SetUpCameraOutputs; null until the first open.
        /// </summary>
        private Size mPreviewSize;
        private SurfaceTexture mSurfaceTexture;
        /// <summary>
        /// Current step of the photo sequence; OnCaptureResult reads it on every result, so a
        /// change takes effect with the next result to arrive.
        /// </summary>
        private CameraState mCameraState;
        private HandlerThread mCameraBackgroundThread;
        private Handler mCameraBackgroundHandler;
        private CaptureRequest mPreviewRequest;
        /// <summary>
        /// Set while a device open is in progress and cleared once StartPreview finds an available
        /// texture or CloseCamera runs; a second OpenCamera during this time does not open the
        /// device again.
        /// </summary>
        private bool mOpeningCamera;
        /// <summary>
        /// Set when StartPreview found the texture unavailable, so the next OpenCamera call retries
        /// StartPreview instead of opening again.
        /// </summary>
        private bool mWaitingForCameraTexture;
        /// <summary>
        /// Minimum time in milliseconds spent in PreCaptureTimeout before the still capture: 1000
        /// on LIMITED hardware, otherwise 0.
        /// </summary>
        private long mPreCaptureTimeoutMs;
        /// <summary>
        /// Elapsed-realtime timestamp at which PreCaptureTimeout began.
        /// </summary>
        private long mCaptureTimer;
        /// <summary>
        /// Stays at "0" until InitCamera selects a camera.
        /// </summary>
        private string mCameraId = "0";
        /// <summary>
        /// Starts true, becomes false in OpenCamera and true again in CloseCamera.
        /// </summary>
        private bool mCameraClosed = true;

        /// <summary>
        /// Both events are raised from the image reader listener on the background handler thread:
        /// PhotoCapturing before the image is read, PhotoCaptured after it, with null bytes when
        /// the read failed.
        /// </summary>
        internal event Action PhotoCapturing;
        internal event EventHandler<PhotoCapturedEventArgs> PhotoCaptured;

        public CameraView(Context context) : base(context)
        {
            mContext = context;
            mCameraStateListener = new CameraStateListener { CameraView = this };
            mCameraCaptureListener = new CameraCaptureListener(OnCaptureResult);
            // The texture view reports its surface to this instance, whose
            // OnSurfaceTextureAvailable opens the camera.
            mCameraTextureView = new CameraTextureView(Context) { SurfaceTextureListener = this };
            AddView(mCameraTextureView);
            // Used for display rotation and display size when choosing the preview size and JPEG
            // orientation.
            mWindowManager = Context.GetSystemService("window").JavaCast<IWindowManager>();
            // Rotation 0 maps to 90, and each quarter turn of the display lowers the value by 90,
            // wrapping round: 90, 0, 270, 180.
            sOrientations.Append((int)SurfaceOrientation.Rotation0, 90);
            sOrientations.Append((int)SurfaceOrientation.Rotation90, 0);
            sOrientations.Append((int)SurfaceOrientation.Rotation180, 270);
            sOrientations.Append((int)SurfaceOrientation.Rotation270, 180);
        }

        internal CameraDevice CameraDevice
        {
            get => mCameraDevice;
            // Setting a new device drops the cached still-capture builder, since that builder was
            // created from the earlier device.
            set
            {
                mCameraDevice = value;
                mStillCaptureRequestBuilder = null;
            }
        }

        /// <summary>
        /// False until InitCamera reads the flash info; while false, every requested flash mode is
        /// stored as Off.
        /// </summary>
        public bool FlashAvailable => mFlashSupported;
        internal CameraFlashMode FlashMode => mCameraFlashMode;
        internal bool CameraClosed => mCameraClosed;

        public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
        {
            mSurfaceTexture = surface;
            OpenCamera(width, height);
        }

        /// <summary>
        /// Returning true lets the texture view release the SurfaceTexture itself; the camera is
        /// not closed here.
        /// </summary>
        public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
        {
            return true;
        }

        /// <summary>
        /// Re-fits the preview matrix to the new view size; it does nothing until a preview size
        /// exists.
        /// </summary>
        public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
        {
            ConfigureTransform(width, height);
        }

        public void OnSurfaceTextureUpdated(SurfaceTexture surface)
        {
        }

        /// <summary>
        /// Must run before the texture surface appears, since OpenCamera and the size selection use
        /// the camera manager and camera id set here. A missing flash value counts as no flash.
        /// </summary>
        internal void InitCamera(CameraOptions cameraOptions)
        {
            mCameraManager = (CameraManager)mContext.GetSystemService(Context.CameraService);
            mCameraId = GetCameraId(cameraOptions);
            var available = (Java.Lang.Boolean)GetCameraCharacteristics(mCameraId)
                .Get(CameraCharacteristics.FlashInfoAvailable);
            mFlashSupported = available != null && (bool)available;

            mPreCaptureTimeoutMs = 0;
            // Only LIMITED hardware gets the 1000 ms wait; any other level, or -1 when the level
            // could not be read, keeps 0.
            var result = GetSupportedHardwareLevel();
            if (result == (int)InfoSupportedHardwareLevel.Limited)
            {
                mPreCaptureTimeoutMs = 1000;
            }
        }

        /// <summary>
        /// Returns the supported hardware level, or -1 if reading or converting the value throws.
        /// </summary>
        private int GetSupportedHardwareLevel()
        {
            try
            {
                var result = (Integer)GetCameraCharacteristics(mCameraId)
                    .Get(CameraCharacteristics.InfoSupportedHardwareLevel);
                return (int)result;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Reuses the preview size from the last SetUpCameraOutputs, so it needs an earlier open to
        /// have set mPreviewSize.
        /// </summary>
        internal void ReOpenCamera()
        {
            OpenCamera(mPreviewSize.Width, mPreviewSize.Height);
        }

        private void OpenCamera(int width, int height)
        {
            if (mContext == null) return;
            // While an open is pending, a repeat call only retries StartPreview when that was
            // waiting for the texture, so the device is not opened twice.
            if (mOpeningCamera)
            {
                if (mWaitingForCameraTexture)
                    StartPreview();
                return;
            }
            mOpeningCamera = true;
            mCameraClosed = false;
            // Outputs come first because ConfigureTransform returns early until mPreviewSize is
            // set. The open itself is asynchronous; its outcome arrives at mCameraStateListener on
            // the background handler.
            SetUpCameraOutputs(width, height);
            ConfigureTransform(width, height);
            mCameraManager.OpenCamera(mCameraId, mCameraStateListener, GetBackgroundHandler());
        }

        /// <summary>
        /// The JPEG reader uses the largest JPEG output size by area and holds at most two images,
        /// and its listener forwards the capture events. That same largest size sets the aspect
        /// ratio the preview size is matched against.
        /// </summary>
        private void SetUpCameraOutputs(int width, int height)
        {
            var characteristics = GetCameraCharacteristics(mCameraId);
            var map = (StreamConfigurationMap)characteristics.Get(CameraCharacteristics.ScalerStreamConfigurationMap);
            var sensorOrientation = (int)characteristics.Get(CameraCharacteristics.SensorOrientation);
            var largest = (Size)Collections.Max(Arrays.AsList(map.GetOutputSizes((int)ImageFormatType.Jpeg)),
                new CompareSizesByArea());
            mImageReader = ImageReader.NewInstance(
                largest.Width, largest.Height, ImageFormatType.Jpeg, 2);
            var imageAvailableListener = new ImageAvailableListener(
                () => PhotoCapturing?.Invoke(),
                bytes => PhotoCaptured?.Invoke(this, new PhotoCapturedEventArgs(mPreviewSize, bytes)));
            mImageReader.SetOnImageAvailableListener(imageAvailableListener, GetBackgroundHandler());
            mPreviewSize = ChooseOptimalSize(width, height, sensorOrientation, map, largest);
            SetCameraTextureViewAspectRatio();
        }

        private CameraCharacteristics GetCameraCharacteristics(string cameraId)
        {
            return mCameraManager.GetCameraCharacteristics(cameraId);
        }

        /// <summary>
        /// Sorts each choice within the maximum into four buckets by aspect match and by whether it
        /// covers the requested view size, then picks in priority: the smallest covering size with
        /// the right ratio, else the largest covering size of another ratio, else the largest
        /// smaller size with the right ratio, else the largest smaller size of another ratio.
        /// choices[0] is returned only when every choice exceeds the maximum.
        /// </summary>
        private static Size ChooseOptimalSize(Size[] choices, int textureViewWidth,
            int textureViewHeight, int maxWidth, int maxHeight, Size aspectRatio)
        {
            var bigEnough = new List<Size>();
            var notBigEnough = new List<Size>();
            var bigEnoughWrongAspectRatio = new List<Size>();
            var notBigEnoughWrongAspectRatio = new List<Size>();
            int width = aspectRatio.Width;
            int height = aspectRatio.Height;
            var aspectRatioValue = height / (double)width;

            // A size matches when its height is within 0.01 px of width times the target ratio;
            // with a 4032x3024 target the ratio is 0.75, so 1440x1080 matches (1440 * 0.75 = 1080)
            // and 1920x1080 does not.
            bool CheckAspectRatio(Size option)
            {
                return Math.Abs(option.Height - option.Width * aspectRatioValue) <= 0.01;
            }

            foreach (var option in choices)
            {
                // Sizes above the cap go into no bucket at all.
                if (option.Width <= maxWidth && option.Height <= maxHeight)
                {
                    if (CheckAspectRatio(option))
                    {
                        if (option.Width >= textureViewWidth && option.Height >= textureViewHeight)
                        {
                            bigEnough.Add(option);
                        }
                        else
                        {
                            notBigEnough.Add(option);
                        }
                    }
                    else
                    {
                        if (option.Width >= textureViewWidth && option.Height >= textureViewHeight)
                        {
                            bigEnoughWrongAspectRatio.Add(option);
                        }
                        else
                        {
                            notBigEnoughWrongAspectRatio.Add(option);
                        }
                    }
                }
            }

            if (bigEnough.Count > 0)
            {
                return (Size)Collections.Min(bigEnough, new CompareSizesByArea());
            }

            if (bigEnoughWrongAspectRatio.Count > 0)
            {
                return (Size)Collections.Max(bigEnoughWrongAspectRatio, new CompareSizesByArea());
            }

            if (notBigEnough.Count > 0)
            {
                return (Size)Collections.Max(notBigEnough, new CompareSizesByArea());
            }


            if (notBigEnoughWrongAspectRatio.Count > 0)
            {
                return (Size)Collections.Max(notBigEnoughWrongAspectRatio, new CompareSizesByArea());
            }

            return choices[0];
        }

        /// <summary>
        /// Converts the view size into the sensor's frame before choosing: when display rotation
        /// and sensor orientation are a quarter turn apart, the width and height of both the view
        /// and the display are swapped. A portrait phone at Rotation0 with a sensor at 90 and a
        /// 1080x2160 view compares sizes against 2160x1080. The display bound is then capped at
        /// 1920x1080, and the candidates are the SurfaceTexture output sizes.
        /// </summary>
        private Size ChooseOptimalSize(int width, int height, int sensorOrientation, StreamConfigurationMap map, Size largest)
        {
            var displayRotation = mWindowManager.DefaultDisplay.Rotation;
            var swappedDimensions = false;
            switch (displayRotation)
            {
                case SurfaceOrientation.Rotation0:
                case SurfaceOrientation.Rotation180:
                    if (sensorOrientation == 90 || sensorOrientation == 270)
                    {
                        swappedDimensions = true;
                    }

                    break;

                case SurfaceOrientation.Rotation90:
                case SurfaceOrientation.Rotation270:
                    if (sensorOrientation == 0 || sensorOrientation == 180)
                    {
                        swappedDimensions = true;
                    }

                    break;
            }

            var size = new Point();
            mWindowManager.DefaultDisplay.GetSize(size);
            var rotatedPreviewWidth = width;
            var rotatedPreviewHeight = height;
            var maxPreviewWidth = size.X;
            var maxPreviewHeight = size.Y;

            if (swappedDimensions)
            {
                rotatedPreviewWidth = height;
                rotatedPreviewHeight = width;
                maxPreviewWidth = size.Y;
                maxPreviewHeight = size.X;
            }

            if (maxPreviewWidth > MAX_PREVIEW_WIDTH) maxPreviewWidth = MAX_PREVIEW_WIDTH;
            if (maxPreviewHeight > MAX_PREVIEW_HEIGHT) maxPreviewHeight = MAX_PREVIEW_HEIGHT;
            var surfaceTextureSizes = map.GetOutputSizes(Class.FromType(typeof(SurfaceTexture)));
            return ChooseOptimalSize(surfaceTextureSizes, rotatedPreviewWidth, rotatedPreviewHeight,
                maxPreviewWidth, maxPreviewHeight, largest);
        }


        /// <summary>
        /// Returns the first camera id whose lens faces the requested way; a camera that reports no
        /// lens facing is skipped, and "0" is returned when none matches.
        /// </summary>
        private string GetCameraId(CameraOptions cameraOptions)
        {
            var lensFacing = cameraOptions == CameraOptions.Front ?
                Integer.ValueOf((int)LensFacing.Front) : Integer.ValueOf((int)LensFacing.Back);
            for (var i = 0; i < mCameraManager.GetCameraIdList().Length; i++)
            {
                var cameraId = mCameraManager.GetCameraIdList()[i];
                var characteristics = GetCameraCharacteristics(cameraId);
                var facing = (Integer)characteristics.Get(CameraCharacteristics.LensFacing);
                if (facing != null && facing == lensFacing)
                {
                    return cameraId;
                }
            }

            return "0";
        }

        /// <summary>
        /// Reapplies the last stored flash mode to the given builder.
        /// </summary>
        private void SetCurrentFlashMode(CaptureRequest.Builder requestBuilder)
        {
            SetFlashMode(requestBuilder, mCameraFlashMode);
        }

        /// <summary>
        /// Applies a new mode to the live preview by rebuilding the preview request and replacing
        /// the repeating request. It needs a configured session, since both the builder and the
        /// session come from StartPreview and OnConfigured. Only CameraAccessException is caught.
        /// </summary>
        internal void SetFlashMode(CameraFlashMode cameraFlashMode)
        {
            try
            {
                SetFlashMode(mPreviewRequestBuilder, cameraFlashMode);
                mPreviewRequest = mPreviewRequestBuilder.Build();
                mCameraCaptureSession.SetRepeatingRequest(mPreviewRequest, mCameraCaptureListener, GetBackgroundHandler());
            }
            catch (CameraAccessException cameraAccessException)
            {
                cameraAccessException.PrintStackTrace();
            }
        }

        private void SetFlashMode(CaptureRequest.Builder requestBuilder, CameraFlashMode cameraFlashMode)
        {
            // The effective mode is stored before the keys are set, so FlashMode reports Off when
            // flash is unsupported. Off, On and Auto are driven through the auto-exposure mode
            // with the flash unit off; Torch keeps plain auto-exposure On and switches the flash
            // unit itself, since the flash mode key only takes effect when auto-exposure is not
            // controlling the flash.
            mCameraFlashMode = mFlashSupported ? cameraFlashMode : CameraFlashMode.Off;
            switch (mCameraFlashMode)
            {
                case CameraFlashMode.Off:
                    requestBuilder.Set(CaptureRequest.ControlAeMode,
                        Integer.ValueOf((int)ControlAEMode.On));
                    requestBuilder.Set(CaptureRequest.FlashMode,
                        Integer.ValueOf((int)Android.Hardware.Camera2.FlashMode.Off));
                    break;

                case CameraFlashMode.On:
                    requestBuilder.Set(CaptureRequest.ControlAeMode,
                        Integer.ValueOf((int)ControlAEMode.OnAlwaysFlash));
                    requestBuilder.Set(CaptureRequest.FlashMode,
                        Integer.ValueOf((int)Android.Hardware.Camera2.FlashMode.Off));
                    break;

                case CameraFlashMode.Auto:
                    requestBuilder.Set(CaptureRequest.ControlAeMode,
                        Integer.ValueOf((int)ControlAEMode.OnAutoFlash));
                    requestBuilder.Set(CaptureRequest.FlashMode,
                        Integer.ValueOf((int)Android.Hardware.Camera2.FlashMode.Off));
                    break;

                case CameraFlashMode.Torch:
                    requestBuilder.Set(CaptureRequest.ControlAeMode,
                        Integer.ValueOf((int)ControlAEMode.On));
                    requestBuilder.Set(CaptureRequest.FlashMode,
                        Integer.ValueOf((int)Android.Hardware.Camera2.FlashMode.Torch));
                    break;
            }
        }

        /// <summary>
        /// Maps display rotation plus sensor orientation to JPEG rotation; rotation 0 with sensor
        /// 90 gives (90+90+270)%360 = 90.
        /// </summary>
        private static int GetOrientation(int rotation, int sensorOrientation)
        {
            return (sOrientations.Get(rotation) + sensorOrientation + 270) % 360;
        }


        /// <summary>
        /// Passes the preview size to the texture view in the order of the current screen
        /// orientation: width first in landscape and swapped in portrait, because ChooseOptimalSize
        /// picks the size in the sensor's frame.
        /// </summary>
        private void SetCameraTextureViewAspectRatio()
        {
            var orientation = Resources.Configuration.Orientation;
            if (orientation == Orientation.Landscape)
            {
                mCameraTextureView.SetAspectRatio(mPreviewSize.Width, mPreviewSize.Height);
            }
            else
            {
                mCameraTextureView.SetAspectRatio(mPreviewSize.Height, mPreviewSize.Width);
            }
        }

        public void StartPreview()
        {
            // Returns quietly until both a device and a preview size exist; if the texture is not
            // yet available, it sets mWaitingForCameraTexture and waits for the next OpenCamera
            // call to retry.
            if (CameraDevice == null || mPreviewSize == null)
            {
                return;
            }

            if (!mCameraTextureView.IsAvailable)
            {
                mWaitingForCameraTexture = true;
                return;
            }

            // Clearing mOpeningCamera here lets a later OpenCamera call start a new open.
            mWaitingForCameraTexture = false;
            mOpeningCamera = false;
            var texture = mCameraTextureView.SurfaceTexture;
            texture.SetDefaultBufferSize(mPreviewSize.Width, mPreviewSize.Height);
            var surface = new Surface(texture);
            mPreviewRequestBuilder = CameraDevice.CreateCaptureRequest(CameraTemplate.Preview);
            mPreviewRequestBuilder.AddTarget(surface);
            // The session outputs are the preview surface and the JPEG reader surface; the reader
            // must be listed here so the still capture can target it later. A failed configuration
            // is ignored, leaving no session and no preview.
            CameraDevice.CreateCaptureSession(
                new List<Surface> { surface, mImageReader.Surface },
                new CameraCaptureStateListener
                {
                    OnConfigureFailedAction = session => { },
                    OnConfiguredAction = OnConfigured
                }, null);
        }

        /// <summary>
        /// Skips a session that arrives after the device was closed. Otherwise it stores the
        /// session and starts the repeating preview with continuous-picture autofocus and the
        /// current flash mode, keeping the built request in mPreviewRequest so UnlockFocus can
        /// restart it later.
        /// </summary>
        private void OnConfigured(CameraCaptureSession session)
        {
            if (mCameraDevice == null)
                return;
            mCameraCaptureSession = session;
            try
            {
                mPreviewRequestBuilder.Set(CaptureRequest.ControlAfMode,
                    Integer.ValueOf((int)ControlAFMode.ContinuousPicture));
                SetCurrentFlashMode(mPreviewRequestBuilder);
                mPreviewRequest = mPreviewRequestBuilder.Build();
                mCameraCaptureSession.SetRepeatingRequest(mPreviewRequest,
                    mCameraCaptureListener, GetBackgroundHandler());
            }
            catch (CameraAccessException cameraAccessException)
            {
                cameraAccessException.PrintStackTrace();
            }
        }

        internal void TakePhoto()
        {
            LockFocus();
        }

        /// <summary>
        /// Starts the photo sequence with one request carrying the AF start trigger; the builder
        /// keeps that trigger until UnlockFocus replaces it. The state is set before the capture is
        /// sent, so the result it produces is already handled as WaitingForLock.
        /// </summary>
        private void LockFocus()
        {
            try
            {
                mPreviewRequestBuilder.Set(CaptureRequest.ControlAfTrigger,
                    Integer.ValueOf((int)ControlAFTrigger.Start));
                mCameraState = CameraState.WaitingForLock;
                mCameraCaptureSession.Capture(mPreviewRequestBuilder.Build(),
                    mCameraCaptureListener, GetBackgroundHandler());
            }
            catch (CameraAccessException cameraAccessException)
            {
                cameraAccessException.PrintStackTrace();
            }
        }

        /// <summary>
        /// Used when exposure has not converged: it sends one request with the AE precapture
        /// trigger and waits in WaitingPreCapture for metering to start.
        /// </summary>
        private void PreCapture()
        {
            try
            {
                mPreviewRequestBuilder.Set(CaptureRequest.ControlAePrecaptureTrigger,
                    Integer.ValueOf((int)ControlAEPrecaptureTrigger.Start));
                mCameraState = CameraState.WaitingPreCapture;
                mCameraCaptureSession.Capture(mPreviewRequestBuilder.Build(),
                    mCameraCaptureListener, GetBackgroundHandler());
                // The trigger is one-shot, so later requests built from the builder must not
                // repeat it.
                mPreviewRequestBuilder.Set(CaptureRequest.ControlAePrecaptureTrigger,
                    Integer.ValueOf((int)ControlAEPrecaptureTrigger.Idle));
            }
            catch (CameraAccessException cameraAccessException)
            {
                cameraAccessException.PrintStackTrace();
            }
        }

        /// <summary>
        /// Runs from OnCaptureResult in the CapturePicture state. The still builder is created once
        /// per device and targets the JPEG reader, with the same autofocus and flash settings as
        /// the preview and a JPEG orientation derived from display rotation and sensor orientation.
        /// The repeating preview is stopped before the still request, and the completion callback
        /// has a null handler, so UnlockFocus runs on the looper of the thread making this call.
        /// </summary>
        private void CaptureStillPicture()
        {
            try
            {
                if (mContext == null || CameraDevice == null)
                {
                    return;
                }

                if (mStillCaptureRequestBuilder == null)
                {
                    mStillCaptureRequestBuilder = CameraDevice.CreateCaptureRequest(CameraTemplate.StillCapture);
                }

                mStillCaptureRequestBuilder.AddTarget(mImageReader.Surface);
                mStillCaptureRequestBuilder.Set(CaptureRequest.ControlAfMode,
                    Integer.ValueOf((int)ControlAFMode.ContinuousPicture));
                SetCurrentFlashMode(mStillCaptureRequestBuilder);
                var characteristics = GetCameraCharacteristics(CameraDevice.Id);
                var sensorOrientation = (int)characteristics.Get(CameraCharacteristics.SensorOrientation);
                var rotation = (int)mWindowManager.DefaultDisplay.Rotation;
                mStillCaptureRequestBuilder.Set(CaptureRequest.JpegOrientation,
                    Integer.ValueOf(GetOrientation(rotation, sensorOrientation)));
                mCameraCaptureSession.StopRepeating();
                mCameraCaptureSession.Capture(mStillCaptureRequestBuilder.Build(),
                    new CameraCaptureStillPictureSessionCallback(UnlockFocus), null);
                // PictureTaken makes OnCaptureResult ignore any result still in flight until
                // UnlockFocus sets Preview.
                mCameraState = CameraState.PictureTaken;
            }
            catch (CameraAccessException cameraAccessException)
            {
                cameraAccessException.PrintStackTrace();
            }
        }

        /// <summary>
        /// Called when the still capture completes.
        /// </summary>
        private void UnlockFocus()
        {
            try
            {
                // Cancel releases the AF lock that LockFocus started, before the repeating preview
                // resumes; the trigger then goes back to idle so later requests do not repeat it.
                mPreviewRequestBuilder.Set(CaptureRequest.ControlAfTrigger,
                    Integer.ValueOf((int)ControlAFTrigger.Cancel));
                SetCurrentFlashMode(mPreviewRequestBuilder);
                mCameraCaptureSession.Capture(mPreviewRequestBuilder.Build(),
                    mCameraCaptureListener, GetBackgroundHandler());
                mPreviewRequestBuilder.Set(CaptureRequest.ControlAfTrigger,
                    Integer.ValueOf((int)ControlAFTrigger.Idle));
                mCameraState = CameraState.Preview;
                // The preview restarts from the mPreviewRequest built earlier, so the flash mode
                // set on the builder above reaches only the single cancel request.
                mCameraCaptureSession.SetRepeatingRequest(mPreviewRequest,
                    mCameraCaptureListener, GetBackgroundHandler());
            }
            catch (CameraAccessException cameraAccessException)
            {
                cameraAccessException.PrintStackTrace();
            }
        }

        /// <summary>
        /// True once more than mPreCaptureTimeoutMs have passed since StartCaptureTimer; on LIMITED
        /// hardware a timer started at 5000 ms gives false at 5600 and true at 6100, and with 0 any
        /// later millisecond passes.
        /// </summary>
        private bool CheckPreCaptureTimeout()
        {
            return (SystemClock.ElapsedRealtime() - mCaptureTimer) > mPreCaptureTimeoutMs;
        }

        private void StartCaptureTimer()
        {
            mCaptureTimer = SystemClock.ElapsedRealtime();
        }

        /// <summary>
        /// Advances the photo sequence on each result from the repeating preview or the trigger
        /// captures; in Preview and PictureTaken nothing changes.
        /// </summary>
        private void OnCaptureResult(CaptureResult captureResult)
        {
            Integer aeState;

            // Reads the aeState of the enclosing method, so it is only called after aeState has
            // been assigned and checked for null.
            bool CheckState(ControlAEState controlAeState)
            {
                return aeState.IntValue() == (int)controlAeState;
            }

            switch (mCameraState)
            {
                case CameraState.WaitingForLock:
                    // A device that reports no AF state goes straight to the wait before capture.
                    // Otherwise the AF value itself is not inspected: converged or unreported
                    // exposure goes to the wait, and any other exposure state runs the precapture
                    // sequence.
                    var afState = (Integer)captureResult.Get(CaptureResult.ControlAfState);
                    if (afState == null)
                    {
                        StartCapturePicture();
                    }
                    else
                    {
                        aeState = (Integer)captureResult.Get(CaptureResult.ControlAeState);
                        if (aeState == null || CheckState(ControlAEState.Converged))
                        {
                            StartCapturePicture();
                        }
                        else
                        {
                            PreCapture();
                        }
                    }

                    break;
                case CameraState.WaitingPreCapture:
                    // Moves on once metering has started or flash is needed; a device that reports
                    // no AE state moves on at once.
                    aeState = (Integer)captureResult.Get(CaptureResult.ControlAeState);
                    if (aeState == null
                        || CheckState(ControlAEState.Precapture)
                        || CheckState(ControlAEState.FlashRequired))
                    {
                        mCameraState = CameraState.WaitingNonPreCapture;
                    }

                    break;
                case CameraState.WaitingNonPreCapture:
                    // Waits until precapture metering has finished, that is, until any state other
                    // than PRECAPTURE is reported.
                    aeState = (Integer)captureResult.Get(CaptureResult.ControlAeState);
                    if (aeState == null || !CheckState(ControlAEState.Precapture))
                    {
                        StartCapturePicture();
                    }

                    break;
                case CameraState.PreCaptureTimeout:
                    // Each result checks the timer; the capture itself is sent by the first result
                    // that arrives after the state changes to CapturePicture.
                    if (CheckPreCaptureTimeout())
                    {
                        mCameraState = CameraState.CapturePicture;
                    }

                    break;

                case CameraState.CapturePicture:
                    CaptureStillPicture();
                    break;
            }
        }


        /// <summary>
        /// Enters the timed wait; the still capture is not sent here.
        /// </summary>
        private void StartCapturePicture()
        {
            mCameraState = CameraState.PreCaptureTimeout;
            StartCaptureTimer();
        }

        /// <summary>
        /// Creates the background thread lazily, so after StopBackgroundThread the next caller gets
        /// a new thread and handler.
        /// </summary>
        private Handler GetBackgroundHandler()
        {
            if (mCameraBackgroundThread == null)
            {
                mCameraBackgroundThread = new HandlerThread("CameraBackgroundThread");
                mCameraBackgroundThread.Start();
                mCameraBackgroundHandler = new Handler(mCameraBackgroundThread.Looper);
            }
            return mCameraBackgroundHandler;
        }

        /// <summary>
        /// QuitSafely lets messages that are already due finish before the looper stops; the fields
        /// are cleared so GetBackgroundHandler starts a fresh thread, and any exception is
        /// swallowed.
        /// </summary>
        private void StopBackgroundThread()
        {
            try
            {
                mCameraBackgroundThread?.QuitSafely();
                mCameraBackgroundThread = null;
                mCameraBackgroundHandler = null;
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Builds the texture view matrix for the current display rotation and returns early until
        /// the surface texture and preview size exist. The buffer rectangle uses the preview height
        /// as its width and the preview width as its height.
        /// </summary>
        private void ConfigureTransform(int viewWidth, int viewHeight)
        {
            if (mSurfaceTexture == null || mPreviewSize == null || mContext == null)
            {
                return;
            }

            var windowManager = mContext.GetSystemService("window").JavaCast<IWindowManager>();
            var rotation = windowManager.DefaultDisplay.Rotation;
            var matrix = new Matrix();
            var viewRectF = new RectF(0, 0, viewWidth, viewHeight);
            var bufferRectF = new RectF(0, 0, mPreviewSize.Height, mPreviewSize.Width);
            float centerX = viewRectF.CenterX();
            var centerY = viewRectF.CenterY();
            // Landscape rotations need scaling and rotating, upside down only a half turn; in
            // portrait the identity matrix is applied.
            if (rotation == SurfaceOrientation.Rotation90 || rotation == SurfaceOrientation.Rotation270)
            {
                bufferRectF.Offset(centerX - bufferRectF.CenterX(), centerY - bufferRectF.CenterY());
                matrix.SetRectToRect(viewRectF, bufferRectF, Matrix.ScaleToFit.Fill);
                // The scale is taken from the larger of the two ratios: a 1920x1080 view with a
                // 1920x1080 preview gives max(1080/1080, 1920/1920) = 1.
                var scale = Math.Max((float)viewHeight / mPreviewSize.Height, (float)viewWidth / mPreviewSize.Width);
                matrix.PostScale(scale, scale, centerX, centerY);
                // Rotation90 has the enum value 1 and Rotation270 the value 3, so this rotates by
                // -90 and 90 degrees.
                matrix.PostRotate(90 * ((int)rotation - 2), centerX, centerY);
            }
            else if (rotation == SurfaceOrientation.Rotation180)
            {
                matrix.PostRotate(180, centerX, centerY);
            }

            mCameraTextureView.SetTransform(matrix);
        }

        /// <summary>
        /// Lays out the texture view only when the bounds changed, passing the new width and
        /// height.
        /// </summary>
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            if (!changed) return;
            var width = right - left;
            var height = bottom - top;
            mCameraTextureView.Layout(width, height);
        }

        /// <summary>
        /// Releases session, device and reader in that order, clears the opening flag so a later
        /// OpenCamera starts fresh, marks the camera closed and stops the background thread. An
        /// exception ends the remaining steps and is swallowed.
        /// </summary>
        internal void CloseCamera()
        {
            try
            {
                mCameraCaptureSession?.Close();
                mCameraCaptureSession = null;
                mCameraDevice?.Close();
                mCameraDevice = null;
                mStillCaptureRequestBuilder = null;
                mImageReader?.Close();
                mImageReader = null;
                mOpeningCamera = false;
                mCameraClosed = true;
                StopBackgroundThread();
            }
            catch
            {
                // ignored
            }
        }
    }
}
