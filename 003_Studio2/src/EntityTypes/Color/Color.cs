/*
 * An RGBA colour with float components, serialized by Json.NET through its four public fields. The
 * constructor defaults alpha to 1, while default(Color) is all zeros, alpha included. Equality
 * compares all four components exactly, and the hash is built from the same four.
 */
using System;
using Newtonsoft.Json;

namespace EntityTypes.Color
{
    /// <summary>An RGBA colour of the entity model, components 0..1.</summary>
    public struct Color : IEquatable<Color>
    {
        [JsonProperty] public float r;
        [JsonProperty] public float g;
        [JsonProperty] public float b;
        [JsonProperty] public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>
        /// Uses exact float ==, so colours that differ only by rounding are not equal.
        /// </summary>
        public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;
        public override bool Equals(object obj) => obj is Color other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        public static bool operator ==(Color left, Color right) => left.Equals(right);
        public static bool operator !=(Color left, Color right) => !left.Equals(right);
    }
}
