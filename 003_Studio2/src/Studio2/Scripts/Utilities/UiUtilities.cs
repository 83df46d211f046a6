/*
 * Stateless helpers that turn values into what the UI shows: count phrases, word-wrapped text, the
 * alpha for controls that can't be used, colours for validated input, and the meter-to-centimeter
 * step the measurement formatting builds on.
 */
using System;
using System.Globalization;
using System.Text;
using Studio2.Scripts.UI.ColorManagement;
using UnityEngine;

namespace Studio2.Scripts.Utilities
{
    /// <summary>
    /// Small helpers for texts, colours and units shown in the UI.
    /// </summary>
    public static partial class UiUtilities
    {
        public enum MeasurementMetrics
        {
            METRIC,
            IMPERIAL,
        }

        private const float INTERACTABLE_ALPHA = 1f;
        private const float NOT_INTERACTABLE_ALPHA = 0.5f;
        private const float CENTIMETERS_PER_METER = 100f;

        /// <summary>"1 clip", "3 clips", "1.5 minutes".</summary>
        public static string SingularPluralCountText(float count, string singularNoun)
        {
            var number = count.ToString("0.##", CultureInfo.InvariantCulture);
            // The count prints with up to two decimals and no trailing zeros (3 → "3", 1.25 →
            // "1.25"). Approximately lets a count within float error of 1 stay singular. Every
            // other count, 0 included, gets a plain "s" appended.
            return Mathf.Approximately(count, 1f) ? $"{number} {singularNoun}" : $"{number} {singularNoun}s";
        }

        /// <summary>Wraps a text at word boundaries into lines of at most <paramref name="maxLineLength"/> characters.</summary>
        public static string StringToMultiLine(string text, int maxLineLength)
        {
            // Null, empty text or a width of zero or less returns the input unchanged.
            if (string.IsNullOrEmpty(text) || maxLineLength <= 0)
            {
                return text;
            }
            var result = new StringBuilder();
            // Windows line breaks are normalised so that each existing line is wrapped on its own.
            // Runs of spaces collapse to one because empty words are dropped.
            var paragraphs = text.Replace("\r\n", "\n").Split('\n');
            for (var p = 0; p < paragraphs.Length; p++)
            {
                if (p > 0)
                {
                    result.Append('\n');
                }
                var lineLength = 0;
                foreach (var word in paragraphs[p].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // A word that would pass the width starts a new line. A word longer than the
                    // width is never split and sits on a line of its own. Example with width 10:
                    // "the quick" is 9 long, and adding "brown" needs 9+1+5=15, so a break comes
                    // first.
                    if (lineLength > 0 && lineLength + 1 + word.Length > maxLineLength)
                    {
                        result.Append('\n');
                        lineLength = 0;
                    }
                    else if (lineLength > 0)
                    {
                        result.Append(' ');
                        lineLength++;
                    }
                    result.Append(word);
                    lineLength += word.Length;
                }
            }
            return result.ToString();
        }

        public static float GetInteractableAlpha(bool isInteractable)
        {
            return isInteractable ? INTERACTABLE_ALPHA : NOT_INTERACTABLE_ALPHA;
        }

        /// <summary>The colour of an entered value: an error when invalid, normal when it is the default, a warning otherwise.</summary>
        public static Color GetValidateableTextColor(bool isValid, bool isDefault)
        {
            if (!isValid)
            {
                return StudioColorManager.GetColor(UIColorTags.SignalErrorPrimary);
            }
            // A valid value that differs from its default is shown in the warning colour.
            return StudioColorManager.GetColor(isDefault ? UIColorTags.PrimaryTextNormal : UIColorTags.SignalWarningPrimary);
        }

        public static float MetersToCm(float meters)
        {
            return meters * CENTIMETERS_PER_METER;
        }
    }
}
