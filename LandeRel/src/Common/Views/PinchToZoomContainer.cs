using System;
using Xamarin.Forms;

namespace LandeRel.Common.Views
{
    /// <summary>
    /// Scales its content with a pinch around the pinch origin; IsZoomed tells whether the content
    /// is shown larger than its normal size.
    /// </summary>
    public class PinchToZoomContainer : ContentView
    {
        public static readonly BindableProperty IsZoomedProperty = BindableProperty.Create(
            nameof(IsZoomed), typeof(bool), typeof(PinchToZoomContainer), false);

        private double mCurrentScale = 1;
        private double mStartScale = 1;
        private double mXOffset;
        private double mYOffset;

        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);
        }

        public bool IsZoomed
        {
            get => (bool)GetValue(IsZoomedProperty);
            set => SetValue(IsZoomedProperty, value);
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Content == null)
            {
                return;
            }

            switch (e.Status)
            {
                case GestureStatus.Started:
                    // The scale is kept from the start, and the anchor is set to the top left so
                    // that the translation below places the pinch origin.
                    mStartScale = Content.Scale;
                    Content.AnchorX = 0;
                    Content.AnchorY = 0;
                    break;
                case GestureStatus.Running:
                    mCurrentScale += (e.Scale - 1) * mStartScale;
                    mCurrentScale = Math.Max(1, mCurrentScale);

                    // The pinch origin in content coordinates, before and after scaling, gives the
                    // translation that keeps it under the fingers.
                    var renderedX = Content.X + mXOffset;
                    var deltaX = renderedX / Width;
                    var deltaWidth = Width / (Content.Width * mStartScale);
                    var originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                    var renderedY = Content.Y + mYOffset;
                    var deltaY = renderedY / Height;
                    var deltaHeight = Height / (Content.Height * mStartScale);
                    var originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                    var targetX = mXOffset - (originX * Content.Width) * (mCurrentScale - mStartScale);
                    var targetY = mYOffset - (originY * Content.Height) * (mCurrentScale - mStartScale);

                    // The content edges never move inside the container.
                    Content.TranslationX = Math.Min(0, Math.Max(targetX, -Content.Width * (mCurrentScale - 1)));
                    Content.TranslationY = Math.Min(0, Math.Max(targetY, -Content.Height * (mCurrentScale - 1)));
                    Content.Scale = mCurrentScale;
                    break;
                case GestureStatus.Completed:
                    mXOffset = Content.TranslationX;
                    mYOffset = Content.TranslationY;
                    break;
            }

            IsZoomed = Content.Scale > 1;
        }
    }
}
