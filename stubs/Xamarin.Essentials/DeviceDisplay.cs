// Stand-in for Xamarin.Essentials.DeviceDisplay (platform half), DisplayInfo, DisplayOrientation, DisplayRotation, DisplayInfoChangedEventArgs.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The phone's screen: 1080x1920 pixels at density 3 (360x640 units), portrait, unless DesktopPlatform.SetMainDisplayInfo changes it.
    /// </summary>
    public static class DeviceDisplay
    {
        private static DisplayInfo sMainDisplayInfo = new DisplayInfo(1080, 1920, 3, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);

        /// <summary>The current screen.</summary>
        public static DisplayInfo MainDisplayInfo => sMainDisplayInfo;

        /// <summary>Raised on the main thread when the screen changes (e.g. the phone turns).</summary>
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;

        internal static void Change(DisplayInfo displayInfo)
        {
            if (displayInfo.Equals(sMainDisplayInfo))
                return;
            sMainDisplayInfo = displayInfo;
            var e = new DisplayInfoChangedEventArgs(displayInfo);
            MainThread.BeginInvokeOnMainThread(() => MainDisplayInfoChanged?.Invoke(null, e));
        }
    }

    /// <summary>A screen's size (pixels), density, orientation, rotation and refresh rate.</summary>
    public readonly struct DisplayInfo : IEquatable<DisplayInfo>
    {
        /// <summary>Creates a display description with a refresh rate.</summary>
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation, DisplayRotation rotation, float rate)
        {
            Width = width;
            Height = height;
            Density = density;
            Orientation = orientation;
            Rotation = rotation;
            RefreshRate = rate;
        }

        /// <summary>Width in pixels.</summary>
        public double Width { get; }
        /// <summary>Height in pixels.</summary>
        public double Height { get; }
        /// <summary>Pixels per unit.</summary>
        public double Density { get; }
        /// <summary>Portrait or landscape.</summary>
        public DisplayOrientation Orientation { get; }
        /// <summary>Rotation from the natural orientation.</summary>
        public DisplayRotation Rotation { get; }
        /// <summary>Refresh rate in Hz.</summary>
        public float RefreshRate { get; }

        /// <inheritdoc />
        public bool Equals(DisplayInfo other) => Width.Equals(other.Width) && Height.Equals(other.Height) && Density.Equals(other.Density) &&
            Orientation == other.Orientation && Rotation == other.Rotation && RefreshRate.Equals(other.RefreshRate);

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is DisplayInfo other && Equals(other);

        /// <inheritdoc />
        public override int GetHashCode() => (Width, Height, Density, Orientation, Rotation, RefreshRate).GetHashCode();
    }

    /// <summary>The screen's orientation.</summary>
    public enum DisplayOrientation
    {
        /// <summary>Not known.</summary>
        Unknown = 0,
        /// <summary>Taller than wide.</summary>
        Portrait = 1,
        /// <summary>Wider than tall.</summary>
        Landscape = 2
    }

    /// <summary>The screen's rotation.</summary>
    public enum DisplayRotation
    {
        /// <summary>Natural.</summary>
        Rotation0 = 1,
        /// <summary>90 degrees.</summary>
        Rotation90 = 2
    }

    /// <summary>The screen after a change.</summary>
    public class DisplayInfoChangedEventArgs : EventArgs
    {
        /// <summary>Creates the arguments.</summary>
        public DisplayInfoChangedEventArgs(DisplayInfo displayInfo) => DisplayInfo = displayInfo;

        /// <summary>The new screen.</summary>
        public DisplayInfo DisplayInfo { get; }
    }
}
