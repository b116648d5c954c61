/*
 * Forwards Android Camera2 device lifecycle callbacks to the attached CameraView, which starts
 * preview once the device opens and closes the camera on disconnect or error.
 */
using Android.Hardware.Camera2;
using LandeRel.Droid.NativeViews;

namespace LandeRel.Droid.Listeners
{
    public class CameraStateListener : CameraDevice.StateCallback
    {
        internal CameraView CameraView { get; set; }

        public override void OnOpened(CameraDevice cameraDevice)
        {
            // Without a view, the opened device is neither stored nor previewed.
            if (CameraView == null)
                return;

            CameraView.CameraDevice = cameraDevice;
            CameraView.StartPreview();
        }

        public override void OnDisconnected(CameraDevice cameraDevice)
        {
            CameraView?.CloseCamera();
        }

        public override void OnError(CameraDevice cameraDevice, CameraError cameraError)
        {
            if (CameraView == null)
            {
                // With no view to close it, the device is closed here directly.
                cameraDevice.Close();
            }
            else
            {
                CameraView.CloseCamera();
            }
        }
    }
}
