/*
 * Turns JPEG or other encoded image bytes into a rotated, downscaled JPEG byte array, returning
 * null if any step throws. The two public entry points decode the bytes into a bitmap and pass it
 * to Rotate, which scales and rotates it in one matrix pass. The result is then compressed by
 * GetBitmapData. The path-based entry point reads the rotation from the file's EXIF data; the
 * other takes a rotation angle and target size from the caller.
 */
using System;
using System.IO;
using Android.OS;
using Android.Util;
using Android.Media;
using Android.Runtime;
using Android.Graphics;
using LandeRel.Common.Extensions;


namespace LandeRel.Droid
{
    internal static class ImageHelper
    {
        internal static byte[] GetBitmapData(byte[] data, string path, QualityLevel imageQualityLevel)
        {
            // Both bitmaps are declared outside the try so the finally block can dispose whichever
            // ones were created, even when decoding or rotation fails partway.
            Bitmap convertedBitmap = null;
            Bitmap rotatedBitmap = null;

            try
            {
                // convert to bitmap
                convertedBitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);

                // calculate native image rotation
                int rotation = GetRotation(convertedBitmap, path);

                // A 2048x2048 target with Rotate's max-ratio rule keeps the shorter side at or
                // above 2048 unless that would upscale.
                rotatedBitmap = Rotate(convertedBitmap, new Size(2048, 2048), rotation);

                // Quality is derived from the original input bytes here, not from a first
                // compression pass as in the QualityLevel overload below.
                return GetBitmapData(rotatedBitmap, data.GetQuality(imageQualityLevel));
            }
            catch
            {
                return null;
            }
            finally
            {
                rotatedBitmap?.Dispose();
                convertedBitmap?.Dispose();
            }
        }

        private static int GetRotation(Bitmap bitmap, string path)
        {
            try
            {
                // Without a file path there is no EXIF source, so the image is treated as already
                // upright.
                if (string.IsNullOrEmpty(path))
                    return 0;

                ExifInterface exifInterface = new ExifInterface(path);
                int rotation = GetRotation(bitmap, exifInterface);
                exifInterface.Dispose();
                return rotation;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private static int GetRotation(Bitmap bitmap, ExifInterface exifInterface)
        {
            if (exifInterface == null)
                return 0;

            try
            {
                Orientation exifOrientation = (Orientation)exifInterface.GetAttributeInt("Orientation", (int)Orientation.Normal);
                switch (exifOrientation)
                {
                    case Orientation.Normal: return 0;
                    case Orientation.Rotate90: return 90;
                    case Orientation.Rotate180: return 180;
                    case Orientation.Rotate270: return 270;
                    // For any other EXIF value, including undefined or mirrored orientations, a
                    // landscape bitmap is assumed to need a 90-degree turn and a portrait one
                    // none.
                    default: return bitmap.Width > bitmap.Height ? 90 : 0;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        internal static byte[] PrepareBitmap(Size imageSize, byte[] data, int degree, QualityLevel imageQualityLevel)
        {
            Bitmap convertedBitmap = null;
            Bitmap scaledBitmap = null;

          
            try
            {
                // convert to bitmap
                convertedBitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);

                scaledBitmap = Rotate(convertedBitmap, imageSize, degree);

                return GetBitmapData(scaledBitmap, imageQualityLevel);
            }
            catch
            {
                return null;
            }
            finally
            {
                scaledBitmap?.Dispose();
                convertedBitmap?.Dispose();
            }
        }

        private static Bitmap Rotate(Bitmap bitmap, Size imageSize, int degree)
        {
            int convertedPhotoWidth = bitmap.Width;
            int convertedPhotoHeight = bitmap.Height;

            float widthScaleFactor = (float)imageSize.Width / convertedPhotoWidth;
            float heightScaleFactor = (float)imageSize.Height / convertedPhotoHeight;

            // Taking the larger ratio fits the shorter side to the target, e.g. 4000x3000 into
            // 2048x2048 gives max(0.512, 0.683) = 0.683, about 2731x2048; clamping to [0.1, 1]
            // stops upscaling and extreme shrinking.
            float scaleFactor = Math.Max(widthScaleFactor, heightScaleFactor);
            scaleFactor = Math.Max(scaleFactor, 0.1f);
            scaleFactor = Math.Min(scaleFactor, 1f);

            using (Matrix matrix = new Matrix())
            {
                matrix.PostRotate(degree);
                // PreScale puts the scale before the rotation, so the bitmap is scaled in its own
                // axes and then turned by the given degrees.
                matrix.PreScale(scaleFactor, scaleFactor);
                return Bitmap.CreateBitmap(bitmap, 0, 0, convertedPhotoWidth, convertedPhotoHeight, matrix, false);
            }
        }

        private static byte[] GetBitmapData(Bitmap bitmap, QualityLevel imageQualityLevel)
        {
            // A full-quality compression is made first so the chosen quality can be computed from
            // those bytes; the bitmap is then compressed a second time at that quality.
            byte[] dataCompressed = GetBitmapData(bitmap, 100);
            return GetBitmapData(bitmap, dataCompressed.GetQuality(imageQualityLevel));
        }

        private static byte[] GetBitmapData(Bitmap bitmap, int quality)
        {
            using MemoryStream streamCompressed = new MemoryStream();

            bitmap.Compress(Bitmap.CompressFormat.Jpeg, quality, streamCompressed);
            byte[] dataCompressed = streamCompressed.ToArray();
            streamCompressed.Close();
            streamCompressed.Dispose();

            return dataCompressed;
        }
    }
}
