using System;

namespace LandeRel.Common.Views
{
    /// <summary>
    /// The bytes of a photo taken by a CameraView; null when the platform could not prepare them.
    /// </summary>
    public class MediaCapturedEventArgs : EventArgs
    {
        public MediaCapturedEventArgs(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }
}
