using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xamarin.Forms;

namespace LandeRel.Common.Extensions
{
    /// <summary>
    /// Helpers for elements, cancellation sources and hashes.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// True for the application's top element (its parent is the Application).
        /// </summary>
        public static bool IsParentApp(this Element element)
        {
            return element?.Parent is Application;
        }

        /// <summary>
        /// The nearest ancestor that is a VisualElement, or null.
        /// </summary>
        public static VisualElement GetParentVisualElement(this Element element)
        {
            var parent = element?.Parent;
            while (parent != null && !(parent is VisualElement))
            {
                parent = parent.Parent;
            }

            return parent as VisualElement;
        }

        /// <summary>
        /// Cancels the current source and puts a new one in its place.
        /// </summary>
        public static void ExchangeNewCancellationTokenSource(ref CancellationTokenSource cancellationTokenSource)
        {
            var oldCancellationTokenSource = Interlocked.Exchange(ref cancellationTokenSource, new CancellationTokenSource());
            oldCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Upper-case hex MD5 of the UTF-8 text.
        /// </summary>
        public static string GetMd5Hash(string value)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(value ?? string.Empty)));
        }
    }
}
