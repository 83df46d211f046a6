using System.Collections.Generic;
using Entities.Components;

namespace Entities.Helper
{
    /// <summary>
    /// Actor body measurements. Only the height is required; the others follow from it unless set. A measurement
    /// kept as a negative number is not set by the user: its absolute value is the one derived from the height.
    /// </summary>
    public static class ActorProfileHelper
    {
        public enum Dimension
        {
            Height,
            ShoulderHeight,
            ShoulderWidth,
            ArmSpan,
            HipHeight,
            HipWidth,
            KneeHeight,
            AnkleHeight,
            FootLength
        }

        public const float DefaultHeight = 1.75f;
        public const float MinimumHeight = 1.0f;
        public const float MaximumHeight = 2.3f;

        private static readonly Dictionary<Dimension, float> s_ratioToHeight = new Dictionary<Dimension, float>
        {
            [Dimension.Height] = 1f,
            [Dimension.ShoulderHeight] = 0.818f,
            [Dimension.ShoulderWidth] = 0.259f,
            [Dimension.ArmSpan] = 1.0f,
            [Dimension.HipHeight] = 0.53f,
            [Dimension.HipWidth] = 0.191f,
            [Dimension.KneeHeight] = 0.285f,
            [Dimension.AnkleHeight] = 0.039f,
            [Dimension.FootLength] = 0.152f
        };

        /// <summary>The measurements the actor-profile panel offers, in the order it shows them.</summary>
        public static readonly IReadOnlyList<ActorProfileMeasurement> s_UserConfigurableProfileDimensions = new[]
        {
            new ActorProfileMeasurement(Dimension.Height, "Height"),
            new ActorProfileMeasurement(Dimension.ShoulderHeight, "Shoulder height"),
            new ActorProfileMeasurement(Dimension.ShoulderWidth, "Shoulder width"),
            new ActorProfileMeasurement(Dimension.ArmSpan, "Arm span"),
            new ActorProfileMeasurement(Dimension.HipHeight, "Hip height"),
            new ActorProfileMeasurement(Dimension.HipWidth, "Hip width"),
            new ActorProfileMeasurement(Dimension.KneeHeight, "Knee height"),
            new ActorProfileMeasurement(Dimension.AnkleHeight, "Ankle height"),
            new ActorProfileMeasurement(Dimension.FootLength, "Foot length")
        };

        public static bool IsRequired(Dimension dimension) => dimension == Dimension.Height;

        /// <summary>The default of a measurement for the default height; <paramref name="asAutoset"/> marks it as derived (negative).</summary>
        public static float GetDefaultValue(Dimension dimension, bool asAutoset)
        {
            var value = DerivedFromHeight(dimension, DefaultHeight);
            return asAutoset && !IsRequired(dimension) ? -value : value;
        }

        public static float DerivedFromHeight(Dimension dimension, float height) => s_ratioToHeight[dimension] * height;

        public static void GetMinimumMaximum(Dimension dimension, out float min, out float max)
        {
            min = DerivedFromHeight(dimension, MinimumHeight);
            max = DerivedFromHeight(dimension, MaximumHeight);
        }

        /// <summary>A measurement of a set of measurements: the user's value, or the one derived from the height.</summary>
        internal static float GetValue(IReadOnlyDictionary<Dimension, float> measurements, Dimension dimension, out bool isAutoset)
        {
            if (measurements.TryGetValue(dimension, out var value) && value > 0f)
            {
                isAutoset = false;
                return value;
            }

            isAutoset = true;
            var height = measurements.TryGetValue(Dimension.Height, out var h) && h > 0f ? h : DefaultHeight;
            return -DerivedFromHeight(dimension, height);
        }

        /// <summary>Makes the measurements the user did not set follow the current height again.</summary>
        public static void AutoScaleDimensions(Dictionary<Dimension, float> measurements)
        {
            foreach (var dimension in new List<Dimension>(measurements.Keys))
            {
                if (measurements[dimension] <= 0f)
                    measurements[dimension] = GetValue(measurements, dimension, out _);
            }
        }

        public static Dictionary<Dimension, float> CreateDefaultMeasurements()
        {
            var measurements = new Dictionary<Dimension, float>();
            foreach (var dimension in s_ratioToHeight.Keys)
                measurements[dimension] = GetDefaultValue(dimension, true);
            return measurements;
        }

        public static void ResetDimensionsToDefault(ActorProfileComponent component) => component.SetMeasurements(CreateDefaultMeasurements());

        public static void ResetDimensionsToDefault(ActorProfileData data) => data.SetMeasurements(CreateDefaultMeasurements());
    }
}
