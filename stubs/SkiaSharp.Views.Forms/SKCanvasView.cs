// Stand-in for SkiaSharp.Views.Forms.SKCanvasView and SKPaintSurfaceEventArgs (SkiaSharp.Views.Forms): draws on a SkiaSharp raster surface.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    /// <summary>
    /// A view whose content the app draws in <see cref="PaintSurface"/>; it is drawn on a raster surface of the view's size
    /// (one pixel per unit) whenever it is invalidated or resized.
    /// </summary>
    public class SKCanvasView : View
    {
        #region Bindable Properties

        /// <summary>Bindable property of <see cref="EnableTouchEvents"/>.</summary>
        public static readonly BindableProperty EnableTouchEventsProperty = BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

        #endregion

        #region Properties

        /// <summary>Whether the view reports touches (no touch events are raised here).</summary>
        public bool EnableTouchEvents { get => (bool)GetValue(EnableTouchEventsProperty); set => SetValue(EnableTouchEventsProperty, value); }

        /// <summary>The size of the drawing surface in pixels: the view's size, at least 1x1.</summary>
        public SKSize CanvasSize => new SKSize(Math.Max(1, (int)Math.Ceiling(Width)), Math.Max(1, (int)Math.Ceiling(Height)));

        #endregion

        #region Events

        /// <summary>Raised to draw the view's content on the given surface.</summary>
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        #endregion

        #region Methods

        /// <summary>
        /// Draws the view again: raises <see cref="PaintSurface"/> with a new raster surface of <see cref="CanvasSize"/>.
        /// </summary>
        public void InvalidateSurface()
        {
            var size = CanvasSize;
            var info = new SKImageInfo((int)size.Width, (int)size.Height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            using (var surface = SKSurface.Create(info))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
            }
        }

        /// <summary>
        /// Raises <see cref="PaintSurface"/>.
        /// </summary>
        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        /// <summary>
        /// A new size is drawn at once, as the platform view does.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        #endregion
    }

    /// <summary>
    /// The surface an <see cref="SKCanvasView"/> is drawn on.
    /// </summary>
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        /// <summary>Creates the arguments for a surface and its image info.</summary>
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        /// <summary>The surface to draw on.</summary>
        public SKSurface Surface { get; }

        /// <summary>Size and pixel format of the surface.</summary>
        public SKImageInfo Info { get; }
    }
}
