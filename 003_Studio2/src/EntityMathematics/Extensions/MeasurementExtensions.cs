using System.Globalization;
using System.Numerics;

namespace EntityMathematics.Extensions
{
    /// <summary>Measurements in metres as the studio reports them.</summary>
    public static class MeasurementExtensions
    {
        public static float Magnitude(this Vector3 vector) => vector.Length();

        public static float MetersToCm(this float meters) => meters * 100f;

        /// <summary>A length in metres as whole centimetres, e.g. "175 cm".</summary>
        public static string GetMeasurementString(this float meters) =>
            string.Format(CultureInfo.InvariantCulture, "{0:0} cm", meters.MetersToCm());
    }
}
