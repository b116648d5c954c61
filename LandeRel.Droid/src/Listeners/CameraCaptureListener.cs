/*
 * Forwards every completed and every partial capture result from a capture session to one callback
 * given at construction, so a single handler sees both kinds in the order they arrive. A null
 * callback makes both overrides do nothing.
 */
using Android.Hardware.Camera2;
using System;

namespace LandeRel.Droid.Listeners
{
    public class CameraCaptureListener : CameraCaptureSession.CaptureCallback
    {
        private readonly Action<CaptureResult> mCaptureResultAction;

        public CameraCaptureListener(Action<CaptureResult> captureResultAction)
        {
            mCaptureResultAction = captureResultAction;
        }

        public override void OnCaptureCompleted(
            CameraCaptureSession session,
            CaptureRequest request,
            TotalCaptureResult result)
        {
            mCaptureResultAction?.Invoke(result);
        }

        public override void OnCaptureProgressed(
            CameraCaptureSession session,
            CaptureRequest request,
            CaptureResult partialResult)
        {
            mCaptureResultAction?.Invoke(partialResult);
        }
    }
}
