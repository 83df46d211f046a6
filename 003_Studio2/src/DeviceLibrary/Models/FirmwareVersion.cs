/*
 * Wraps a packed uint so that versions order by plain integer comparison. Major outranks minor,
 * which outranks patch, because each field sits in higher bits. TryParse builds a version from
 * text, and ToString prints it back in the same form.
 */
using System;

namespace DeviceLibrary.Models
{
    /// <summary>
    /// A firmware version as the devices report it: one uint packing major (bits 24-31), minor (16-23) and patch (0-15).
    /// </summary>
    public readonly struct FirmwareVersion : IComparable<FirmwareVersion>, IEquatable<FirmwareVersion>
    {
        public uint Value { get; }

        public int Major => (int)(Value >> 24);
        public int Minor => (int)((Value >> 16) & 0xFF);
        public int Patch => (int)(Value & 0xFFFF);

        public FirmwareVersion(uint value)
        {
            Value = value;
        }

        public FirmwareVersion(int major, int minor, int patch)
        {
            // Expects minor 0-255 and patch 0-65535, since the parts are ORed in without masking;
            // for example, 2.1.5 packs to 0x02010005.
            Value = ((uint)major << 24) | ((uint)minor << 16) | (uint)patch;
        }

        /// <summary>
        /// Parses "major.minor.patch" (a leading "v" is allowed).
        /// </summary>
        public static bool TryParse(string text, out FirmwareVersion version)
        {
            version = default;
            // Trims whitespace and then any leading v or V; a null text gives null parts and
            // returns false.
            string[] parts = text?.Trim().TrimStart('v', 'V').Split('.');
            // Parsing major and minor as byte and patch as ushort keeps every parsed value inside
            // its field; for example, "v1.2.3" becomes 1.2.3, while "1.256.0" fails.
            if (parts == null || parts.Length != 3 ||
                !byte.TryParse(parts[0], out byte major) || !byte.TryParse(parts[1], out byte minor) ||
                !ushort.TryParse(parts[2], out ushort patch))
            {
                return false;
            }

            version = new FirmwareVersion(major, minor, patch);
            return true;
        }

        public int CompareTo(FirmwareVersion other) => Value.CompareTo(other.Value);
        public bool Equals(FirmwareVersion other) => Value == other.Value;
        public override bool Equals(object obj) => obj is FirmwareVersion other && Equals(other);
        public override int GetHashCode() => (int)Value;
        public override string ToString() => $"{Major}.{Minor}.{Patch}";

        public static bool operator <(FirmwareVersion a, FirmwareVersion b) => a.Value < b.Value;
        public static bool operator >(FirmwareVersion a, FirmwareVersion b) => a.Value > b.Value;
    }
}
