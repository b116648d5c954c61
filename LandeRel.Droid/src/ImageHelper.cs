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
        /// <summary>
        /// Returns null when decoding, rotating or compressing fails; both bitmaps are disposed
        /// either way.
        /// </summary>
        internal static byte[] GetBitmapData(byte[] data, string path, QualityLevel imageQualityLevel)
        {
            Bitmap ConvertedBitmap = null;
            Bitmap RotatedBitmap = null;

            try
            {
                // convert to bitmap
                ConvertedBitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);

                // calculate native image rotation
                int Rotation = GetRotation(ConvertedBitmap, path);

                RotatedBitmap = Rotate(ConvertedBitmap, new Size(2048, 2048), Rotation);

                // Here the quality is derived from the size of the incoming bytes, not from a
                // re-encode as in PrepareBitmap.
                byte[] DataRotated = GetBitmapData(RotatedBitmap, data.GetQuality(imageQualityLevel));

                return DataRotated;
            }
            catch
            {
                return null;
            }
            finally
            {
                RotatedBitmap?.Dispose();
                ConvertedBitmap?.Dispose();
            }
        }

        private static int GetRotation(Bitmap bitmap, string path)
        {
            try
            {
                // Without a file path there is no EXIF data, so the bitmap is kept as decoded.
                if (string.IsNullOrEmpty(path))
                    return 0;

                ExifInterface ExifInterface = new ExifInterface(path);
                int Rotation = GetRotation(bitmap, ExifInterface);
                ExifInterface.Dispose();
                return Rotation;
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
                Orientation ExifOrientation = (Orientation)exifInterface.GetAttributeInt("Orientation", (int)Orientation.Normal);
                switch (ExifOrientation)
                {
                    case Orientation.Normal: return 0;
                    case Orientation.Rotate90: return 90;
                    case Orientation.Rotate180: return 180;
                    case Orientation.Rotate270: return 270;
                    // Unknown or flipped orientations fall back to turning landscape bitmaps
                    // upright by 90 degrees.
                    default: return bitmap.Width > bitmap.Height ? 90 : 0;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Unlike GetBitmapData, the rotation comes from the caller and not from EXIF.
        /// </summary>
        internal static byte[] PrepareBitmap(Size imageSize, byte[] data, int degree, QualityLevel imageQualityLevel)
        {
            Bitmap ConvertedBitmap = null;
            Bitmap ScaledBitmap = null;

          
            try
            {
                // convert to bitmap
                ConvertedBitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);

                ScaledBitmap = Rotate(ConvertedBitmap, imageSize, degree);

                byte[] DataRotated = GetBitmapData(ScaledBitmap, imageQualityLevel);

                return DataRotated;
            }
            catch
            {
                return null;
            }
            finally
            {
                ScaledBitmap?.Dispose();
                ConvertedBitmap?.Dispose();
            }
        }

        private static Bitmap Rotate(Bitmap bitmap, Size imageSize, int degree)
        {
            int ConvertedPhotoWidth = bitmap.Width;
            int ConvertedPhotoHeight = bitmap.Height;

            float WidthScaleFactor = (float)imageSize.Width / ConvertedPhotoWidth;
            float HeightScaleFactor = (float)imageSize.Height / ConvertedPhotoHeight;

            // Taking the larger ratio keeps the shorter side at or above the target, e.g.
            // 4000x3000 to 2048x2048 gives max(0.512, 0.683) = 0.683, so 2732x2048.
            float ScaleFactor = Math.Max(WidthScaleFactor, HeightScaleFactor);
            ScaleFactor = Math.Max(ScaleFactor, 0.1f);
            // The factor stays between 0.1 and 1, so images are only ever shrunk, never enlarged,
            // and never below a tenth.
            ScaleFactor = Math.Min(ScaleFactor, 1f);

            using (Matrix Matrix = new Matrix())
            {
                Matrix.PostRotate(degree);
                // PreScale runs before the rotation already set by PostRotate, so scaling uses the
                // unrotated width and height.
                Matrix.PreScale(ScaleFactor, ScaleFactor);
                return Bitmap.CreateBitmap(bitmap, 0, 0, ConvertedPhotoWidth, ConvertedPhotoHeight, Matrix, false);
            }
        }

        private static byte[] GetBitmapData(Bitmap bitmap, QualityLevel imageQualityLevel)
        {
            // The first pass at quality 100 gives a reference size from which GetQuality picks the
            // final quality for the second pass.
            byte[] DataCompressed = GetBitmapData(bitmap, 100);
            return GetBitmapData(bitmap, DataCompressed.GetQuality(imageQualityLevel));
        }

        private static byte[] GetBitmapData(Bitmap bitmap, int quality)
        {
            using MemoryStream StreamCompressed = new MemoryStream();

            bitmap.Compress(Bitmap.CompressFormat.Jpeg, quality, StreamCompressed);
            byte[] DataCompressed = StreamCompressed.ToArray();
            StreamCompressed.Close();
            StreamCompressed.Dispose();

            return DataCompressed;
        }
    }
}
