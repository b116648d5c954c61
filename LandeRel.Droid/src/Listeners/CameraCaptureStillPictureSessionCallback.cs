/*
 * Reports only that a capture finished by invoking a parameterless action from the
 * completed-result override; session, request and result are dropped, and partial results reach no
 * code here.
 */
using Android.Hardware.Camera2;
using System;

namespace LandeRel.Droid.Listeners
{
    public class CameraCaptureStillPictureSessionCallback : CameraCaptureSession.CaptureCallback
    {
        private readonly Action mOnCaptureCompleted;

        public CameraCaptureStillPictureSessionCallback(Action onCaptureCompleted)
        {
            mOnCaptureCompleted = onCaptureCompleted;
        }

        public override void OnCaptureCompleted(
            CameraCaptureSession session,
            CaptureRequest request,
            TotalCaptureResult result)
        {
            mOnCaptureCompleted?.Invoke();
        }
    }
}
