/*
 * Copies the newest image from an image reader into a byte array and hands it to a callback, after
 * first signalling that a photo is being read. Only the first plane is copied, which for a JPEG
 * reader holds the whole encoded file. Any failure, including a null image from
 * AcquireLatestImage, still ends in the captured callback.
 */
using Android.Media;
using System;
using Android.Runtime;
using Java.Interop;
using Java.Lang;
using Java.Nio;

namespace LandeRel.Droid.Listeners
{
    public class ImageAvailableListener : Java.Lang.Object, ImageReader.IOnImageAvailableListener
    {
        private readonly Action<byte[]> mOnPhotoCaptured;
        private readonly Action mOnPhotoCapturing;

        public ImageAvailableListener(
            Action onPhotoCapturing,
            Action<byte[]> onPhotoCaptured)
        {
            mOnPhotoCapturing = onPhotoCapturing;
            mOnPhotoCaptured = onPhotoCaptured;
        }

        public void OnImageAvailable(ImageReader reader)
        {
            Image image = null;
            ByteBuffer buffer = null;
            try
            {
                mOnPhotoCapturing?.Invoke();
                image = reader.AcquireLatestImage();
                var plane = image.GetPlanes()[0];
                buffer = plane.Buffer;
                var bytes = new byte[buffer.Capacity()];
                buffer.Get(bytes);
                mOnPhotoCaptured?.Invoke(bytes);
            }
            catch (System.Exception)
            {
                // A failed read still ends the shot, without bytes, so the caller stops waiting.
                mOnPhotoCaptured?.Invoke(null);
            }
            finally
            {
                // Close returns the image to the reader so it can deliver further images; the
                // Dispose calls then release the managed wrappers.
                image?.Close();
                image?.Dispose();
                buffer?.Dispose();
            }
        }
    }
}
