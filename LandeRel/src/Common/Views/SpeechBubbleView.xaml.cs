/*
 * Draws a speech-bubble outline with SkiaSharp and pairs it with a view model for text-size
 * buttons. The paint handler builds one closed path: a rounded rectangle with an upward pointer
 * near the right of its top edge. It fills the path white, strokes it black, then draws a gray
 * vertical divider down the middle. The view model wraps the shared FontSizeProvider singleton:
 * each command changes the size, then recomputes the two enable flags from the provider's current
 * values.
 */
using LandeRel.Common.Infrastructure;
using Rg.Plugins.Popup.Pages;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace LandeRel.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpeechBubbleView : Frame
    {
        public SpeechBubbleView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// All geometry is derived from the canvas size. For a 200x100 canvas: cornerRadius is 10
        /// and triangleHeight is 10, so the body's top edge sits at y 11. The pointer base runs
        /// from x 144 to 164, with its tip at (154, 1).
        /// </summary>
        private void SpeechBubbleView_OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKCanvas canvas = e.Surface.Canvas;

            float surfaceWidth = mCanvasView.CanvasSize.Width;
            float surfaceHeight = mCanvasView.CanvasSize.Height;

            // The border stroke is 2 wide and centred on the path, so insetting the edges by 1
            // puts the stroke's outer edge exactly on the surface bounds instead of clipping half
            // of it.
            int borderWidth = 1;
            float cornerRadius = surfaceWidth / 20;

            // Returns the square bounding a circle of cornerRadius around the given centre; ArcTo
            // takes it as the oval to trace.
            SKRect GetCornerRect(float centerX, float centerY)
            {
                return new SKRect(centerX - cornerRadius, centerY - cornerRadius, centerX + cornerRadius, centerY + cornerRadius);
            }

            float triangleHeight = surfaceHeight / 10;
            // The base is twice the height, so each side of the pointer slopes at 45 degrees.
            float triangleSize = triangleHeight * 2;

            float left = borderWidth;
            float right = surfaceWidth - borderWidth;
            float top = borderWidth;
            float bottom = surfaceHeight - borderWidth;

            float topLeftArcCenterX = left + cornerRadius;
            float topY = top + triangleHeight;
            float triangleX = surfaceWidth * 0.72f;

            var topLeftArcStart = new SKPoint(topLeftArcCenterX, topY);
            var triangleStart = new SKPoint(triangleX, topY);
            var triangleTip = new SKPoint(triangleStart.X + triangleSize / 2, top);
            var triangleEnd = new SKPoint(triangleStart.X + triangleSize, topY);
            var topRightArcStart = new SKPoint(right - cornerRadius, topY);
            var rightArcEnd = new SKPoint(right, topY + cornerRadius);
            var rightBottomArcStart = new SKPoint(right, bottom - cornerRadius);
            var bottomRightArcStart = new SKPoint(right - cornerRadius, bottom);
            var bottomLeftArcStart = new SKPoint(topLeftArcCenterX, bottom);
            var leftBottomArcStart = new SKPoint(left, bottom - cornerRadius);
            var leftTopArcStart = new SKPoint(left, topY + cornerRadius);

            // Each centre pairs the x of a horizontal edge end with the y of a vertical edge end,
            // so every arc meets its neighbouring straight edges tangentially.
            var topRightCornerRect = GetCornerRect(topRightArcStart.X, rightArcEnd.Y);
            var bottomRightCornerRect = GetCornerRect(bottomRightArcStart.X, rightBottomArcStart.Y);
            var bottomLeftCornerRect = GetCornerRect(bottomLeftArcStart.X, leftBottomArcStart.Y);
            var topLeftCornerRect = GetCornerRect(topLeftArcStart.X, leftTopArcStart.Y);

            using SKPath path = new SKPath();
            // The outline runs clockwise from the top-left. Because each LineTo ends exactly at
            // the next arc's start, ArcTo with forceMoveTo false adds no extra connecting segment.
            // Angles are in degrees from the positive x axis, clockwise in y-down coordinates, so
            // 270 starts at the top of a corner circle.
            path.MoveTo(topLeftArcStart);
            path.LineTo(triangleStart);
            path.LineTo(triangleTip);
            path.LineTo(triangleEnd);
            path.LineTo(topRightArcStart);
            path.ArcTo(topRightCornerRect, 270, 90, false);
            path.LineTo(rightBottomArcStart);
            path.ArcTo(bottomRightCornerRect, 0, 90, false);
            path.LineTo(bottomLeftArcStart);
            path.ArcTo(bottomLeftCornerRect, 90, 90, false);
            path.LineTo(leftTopArcStart);
            path.ArcTo(topLeftCornerRect, 180, 90, false);
            path.Close();

            using SKPath vertialLinePath = new SKPath();
            // The divider starts at topY, below the pointer, so it stays inside the bubble body.
            vertialLinePath.MoveTo(new SKPoint(surfaceWidth / 2, topY));
            vertialLinePath.LineTo(new SKPoint(surfaceWidth / 2, bottom));

            // Clearing to transparent leaves the area outside the path, beside the pointer and
            // past the rounded corners, see-through.
            canvas.Clear(SKColors.Transparent);

            using SKPaint bgPaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = SKColors.White
            };
            using SKPaint borderPaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColors.Black,
                StrokeWidth = 2,
                IsAntialias = true
            };

            // Forms gives hue, saturation and luminosity as fractions of 1; SkiaSharp takes degrees
            // and percents.
            Color graySeperator = LandeRel.Resources.Colors.WeltaviaExtraLightGray;

            using SKPaint dividerPaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColor.FromHsl((float) graySeperator.Hue * 360, (float) graySeperator.Saturation * 100, (float) graySeperator.Luminosity * 100),
                StrokeWidth = 1,
            };

            // Fill first so the border is not covered by it, and the divider last so it sits on
            // top of both.
            canvas.DrawPath(path, bgPaint);
            canvas.DrawPath(path, borderPaint);
            canvas.DrawPath(vertialLinePath, dividerPaint);
        }
    }

    class SpeechBubbleViewModel : BaseViewModel
    {
        private bool mSmallerTextActive;
        private bool mBiggerTextActive;

        public SpeechBubbleViewModel(IApp app, IPageInteractionContext context)
            : base(app, context)
        {
            IncreaseTextCommand = new Command(IncreaseText);
            DecreaseTextCommand = new Command(DecreaseText);

            // Sets both flags once at construction so the buttons match the provider's current
            // size before any command runs.
            UpdateImages();
        }

        private void IncreaseText()
        {
            FontSizeProvider.Instance.IncreaseTextSize();
            UpdateImages();
        }

        private void DecreaseText()
        {
            FontSizeProvider.Instance.DecreaseTextSize();
            UpdateImages();
        }

        /// <summary>
        /// Only reads the provider and does not clamp it. At an AdditionalIncrease of 0, smaller is
        /// disabled and bigger is enabled; once it reaches MaxIncrease, bigger turns off.
        /// </summary>
        private void UpdateImages()
        {
            var fontSizeProvider = FontSizeProvider.Instance;
            BiggerTextActive = fontSizeProvider.AdditionalIncrease < fontSizeProvider.MaxIncrease;
            SmallerTextActive = fontSizeProvider.AdditionalIncrease > 0;
        }

        public bool SmallerTextActive
        {
            get => mSmallerTextActive;
            set => SetValue(ref mSmallerTextActive, value);
        }

        public bool BiggerTextActive
        {
            get => mBiggerTextActive;
            set => SetValue(ref mBiggerTextActive, value);
        }

        public System.Windows.Input.ICommand IncreaseTextCommand { get; }
        public System.Windows.Input.ICommand DecreaseTextCommand { get; }
    }
}
