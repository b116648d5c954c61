/*
 * Turns the two session-configuration outcomes into settable action fields; each override invokes
 * its field when set and does nothing when it is null, so either outcome can be ignored.
 */
using Android.Hardware.Camera2;
using System;

namespace LandeRel.Droid.Listeners
{
    public class CameraCaptureStateListener : CameraCaptureSession.StateCallback
    {
        public Action<CameraCaptureSession> OnConfiguredAction;
        public Action<CameraCaptureSession> OnConfigureFailedAction;

        public override void OnConfigureFailed(CameraCaptureSession session)
        {
            OnConfigureFailedAction?.Invoke(session);
        }

        public override void OnConfigured(CameraCaptureSession session)
        {
            OnConfiguredAction?.Invoke(session);
        }
    }
}
