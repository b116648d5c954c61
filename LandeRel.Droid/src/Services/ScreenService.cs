/*
 * Converts a value in density-independent units to pixels with the Xamarin.Forms context
 * extension; at density 3, a value of 16 gives 48.
 */
using Android.Content;
using LandeRel.Common.Services;
using Xamarin.Forms.Platform.Android;

namespace LandeRel.Droid.Services
{
    public class ScreenService : IScreenService
    {
        private readonly Context mContext;

        public ScreenService(Context context)
        {
            this.mContext = context;
        }

        public float GetScaledValue(double scale, double value)
        {
            return this.mContext.ToPixels(value);
        }
    }
}
