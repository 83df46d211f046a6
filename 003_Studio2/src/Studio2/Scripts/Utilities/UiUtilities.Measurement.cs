/*
 * Formats a length given in meters as centimeters or as feet and inches, depending on the user's
 * measurement setting, and falls back to metric when no settings can be reached.
 */
using System.Globalization;

namespace Studio2.Scripts.Utilities
{
    public static partial class UiUtilities
    {
        private const float CENTIMETERS_PER_INCH = 2.54f;
        private const int INCHES_PER_FOOT = 12;

        /// <summary>
        /// A length in meters in the unit the user chose in the settings: "175.0 cm", or feet and inches "5' 9.3\"".
        /// </summary>
        public static string GetCurrentSettingMeasurementString(float meters, int decimals, string format = null, bool showUnit = false)
        {
            var metric = StudioRuntimeUnity.playerPrefs?.studioSettingsOptions?.MeasurementMetric.Value ?? MeasurementMetrics.METRIC;
            // Without an explicit format, decimals picks the pattern: 2 gives "0.00", and 0 or
            // less gives "0".
            var numberFormat = format ?? (decimals > 0 ? "0." + new string('0', decimals) : "0");
            var centimeters = MetersToCm(meters);
            if (metric == MeasurementMetrics.METRIC)
            {
                var text = centimeters.ToString(numberFormat, CultureInfo.InvariantCulture);
                return showUnit ? text + " cm" : text;
            }
            var totalInches = centimeters / CENTIMETERS_PER_INCH;
            // Feet are truncated and the remainder goes to inches. Example with one decimal: 1.75
            // m → 175 cm → 68.9 in → 5 ft and 8.9 in, shown as 5' 8.9".
            var feet = (int)(totalInches / INCHES_PER_FOOT);
            var inches = totalInches - feet * INCHES_PER_FOOT;
            var inchesText = inches.ToString(numberFormat, CultureInfo.InvariantCulture);
            return showUnit ? $"{feet}' {inchesText}\"" : $"{feet} {inchesText}";
        }
    }
}
