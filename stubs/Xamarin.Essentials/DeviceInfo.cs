// Stand-in for Xamarin.Essentials.DeviceInfo (platform half), DevicePlatform, DeviceIdiom and DeviceType: an Android phone.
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

        /// <summary>The kind of device: a phone.</summary>
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;

        /// <summary>Virtual: this machine stands in for the phone.</summary>
        public static DeviceType DeviceType => DeviceType.Virtual;

        /// <summary>The device model.</summary>
        public static string Model => "Desktop";

        /// <summary>The device's name (this machine's).</summary>
        public static string Name => Environment.MachineName;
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
        /// <summary>iOS.</summary>
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        /// <summary>UWP.</summary>
        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");
        /// <summary>Unknown.</summary>
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        /// <summary>A platform of the given name.</summary>
        public static DevicePlatform Create(string devicePlatform) => new DevicePlatform(devicePlatform);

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

    /// <summary>A kind of device, compared by name.</summary>
    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        private readonly string mDeviceIdiom;

        private DeviceIdiom(string deviceIdiom)
        {
            if (string.IsNullOrWhiteSpace(deviceIdiom))
                throw new ArgumentNullException(nameof(deviceIdiom));
            mDeviceIdiom = deviceIdiom;
        }

        /// <summary>Phone.</summary>
        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        /// <summary>Tablet.</summary>
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");
        /// <summary>Unknown.</summary>
        public static DeviceIdiom Unknown { get; } = new DeviceIdiom("Unknown");

        /// <summary>An idiom of the given name.</summary>
        public static DeviceIdiom Create(string deviceIdiom) => new DeviceIdiom(deviceIdiom);

        /// <inheritdoc />
        public bool Equals(DeviceIdiom other) => string.Equals(mDeviceIdiom, other.mDeviceIdiom, StringComparison.Ordinal);

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);

        /// <inheritdoc />
        public override int GetHashCode() => mDeviceIdiom == null ? 0 : mDeviceIdiom.GetHashCode();

        /// <summary>The idiom's name, e.g. "Phone".</summary>
        public override string ToString() => mDeviceIdiom ?? string.Empty;

        /// <summary>Same idiom.</summary>
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);

        /// <summary>Other idiom.</summary>
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    /// <summary>Whether the device is real hardware.</summary>
    public enum DeviceType
    {
        /// <summary>Not known.</summary>
        Unknown = 0,
        /// <summary>A real device.</summary>
        Physical = 1,
        /// <summary>An emulator or simulator.</summary>
        Virtual = 2
    }
}
