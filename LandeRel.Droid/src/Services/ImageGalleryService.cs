/*
 * Lets the user pick an image through the system chooser and returns the processed bytes as a
 * task. GetImageBytes starts the picker and installs a callback on the main activity. That
 * callback completes the task with null on cancellation, a missing URI or a failed read. Otherwise
 * it completes with what ImageHelper.GetBitmapData derives from the raw bytes, the URI path and
 * the requested quality.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Resources;

namespace LandeRel.Droid.Services
{
    public class ImageGalleryService : IImageGalleryService
    {
        /// <summary>
        /// Passed to StartActivityForResult and checked in the callback, tying the returned result
        /// to this request.
        /// </summary>
        private const int SelectPictureRequestCode = 1000;

        public Task<byte[]> GetImageBytes(QualityLevel imageQualityLevel)
        {
            var taskCompletionSource = new TaskCompletionSource<byte[]>();

            var imageIntent = new Intent(Intent.ActionPick);
            imageIntent.SetType("image/*");
            imageIntent.SetAction(Intent.ActionGetContent);

            // The main activity holds a single result callback, so each call replaces the one
            // installed by an earlier call.
            MainActivity.Instance.OnActivityResultAction = (requestCode, resultCode, data) =>
            {
                if (resultCode != Result.Ok)
                {
                    imageIntent.Dispose();
                    taskCompletionSource.SetResult(null);
                    return;
                }

                if (requestCode == SelectPictureRequestCode)
                {
                    var uri = data?.Data;
                    if (uri == null)
                    {
                        imageIntent.Dispose();
                        taskCompletionSource.SetResult(null);
                        return;
                    }

                    // Read fully into memory before scaling; very large images cost their full
                    // size in bytes. A failed read completes with null, like a cancelled pick.
                    Stream stream = null;
                    byte[] bytes;
                    try
                    {
                        stream = MainActivity.Instance.ContentResolver.OpenInputStream(uri);
                        bytes = ToByteArray(stream);
                    }
                    catch (Exception)
                    {
                        taskCompletionSource.SetResult(null);
                        return;
                    }
                    finally
                    {
                        // Runs before the final SetResult as well as on the failure path, so the
                        // input stream and the intent are released either way.
                        stream?.Close();
                        stream?.Dispose();
                        imageIntent.Dispose();
                    }

                    taskCompletionSource.SetResult(ImageHelper.GetBitmapData(bytes, uri.Path, imageQualityLevel));
                }
            };

            MainActivity.Instance.StartActivityForResult(Intent.CreateChooser(imageIntent, Strings.ImageChooserTitle), SelectPictureRequestCode);

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Copies from the stream's current position to its end into a memory buffer and returns
        /// that buffer's contents as a new array.
        /// </summary>
        private static byte[] ToByteArray(Stream stream)
        {
            var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            var value = memoryStream.ToArray();
            memoryStream.Close();
            memoryStream.Dispose();
            return value;
        }
    }
}
