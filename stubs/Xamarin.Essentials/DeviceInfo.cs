// Stand-in for Xamarin.Essentials.DeviceInfo (platform half) and DevicePlatform: an Android phone.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Facts about the device: an Android phone, run virtually on this machine.
    /// </summary>
    public static class DeviceInfo
    {
        /// <summary>The operating system: Android.</summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    /// <summary>An operating system, compared by name.</summary>
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string mDevicePlatform;

        private DevicePlatform(string devicePlatform)
        {
            if (string.IsNullOrWhiteSpace(devicePlatform))
                throw new ArgumentNullException(nameof(devicePlatform));
            mDevicePlatform = devicePlatform;
        }

        /// <summary>Android.</summary>
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        /// <inheritdoc />
        public bool Equals(DevicePlatform other) => Equals(other.mDevicePlatform);

        internal bool Equals(string other) => string.Equals(mDevicePlatform, other, StringComparison.Ordinal);

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        /// <inheritdoc />
        public override int GetHashCode() => mDevicePlatform == null ? 0 : mDevicePlatform.GetHashCode();

        /// <summary>The platform's name, e.g. "Android".</summary>
        public override string ToString() => mDevicePlatform ?? string.Empty;

        /// <summary>Same platform.</summary>
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        /// <summary>Other platform.</summary>
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }
}
