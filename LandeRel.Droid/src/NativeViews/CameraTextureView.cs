/*
 * Sizes a TextureView to a stored width-to-height ratio. SetAspectRatio stores the ratio and lays
 * the view out again at its current Width and Height. Layout turns a given size into one with that
 * ratio that covers it. Until a ratio is set, the given size is used unchanged.
 */
using Android.Content;
using Android.Views;

namespace LandeRel.Droid.NativeViews
{
    public class CameraTextureView : TextureView
    {
        private int mRatioHeight;
        private int mRatioWidth;

        public CameraTextureView(Context context) : base(context, null)
        {
        }

        public void SetAspectRatio(int width, int height)
        {
            // Zero is allowed and means no ratio.
            if (width < 0 || height < 0)
            {
                throw new Java.Lang.IllegalArgumentException("Size cannot be negative.");
            }

            // An unchanged ratio skips the extra layout pass.
            if (mRatioWidth == width && mRatioHeight == height)
            {
                return;
            }

            mRatioWidth = width;
            mRatioHeight = height;

            Layout(Width, Height);
        }

        public void Layout(int width, int height)
        {
            int finalWidth, finalHeight;

            // A zero in either part means no ratio is set, which also avoids dividing by zero
            // below.
            if (mRatioWidth == 0 || mRatioHeight == 0)
            {
                finalWidth = width;
                finalHeight = height;
            }
            else
            {
                // Integer math: with ratio 4:3, width 1000 and height 600 give 600*4/3 = 800, so
                // the width is kept and the height becomes 750, larger than the height given.
                if (width > height * mRatioWidth / mRatioHeight)
                {
                    finalWidth = width;
                    finalHeight = width * mRatioHeight / mRatioWidth;
                }
                else
                {
                    finalWidth = height * mRatioWidth / mRatioHeight;
                    finalHeight = height;
                }
            }

            Layout(0, 0, finalWidth, finalHeight);
        }
    }
}
