/*
 * Converts between a speed multiplier, its index in
 * WorldAnimatorController.s_allowedSpeedMultipliers (used as the slider value) and a display
 * label.
 */
using System;
using Entities.Animator;
namespace Studio2.Scripts.Views.PlaybackView.UI
{
	public static class PlaybackSpeedUtilities
    {
        public static float GetPlaybackSpeedMultiplier(int sliderValue)
        {
            // Only the upper bound is checked here; a negative index reaches the array access,
            // which throws IndexOutOfRangeException itself.
            if (sliderValue >= WorldAnimatorController.s_allowedSpeedMultipliers.Length)
            {
                throw new IndexOutOfRangeException(nameof(sliderValue));
            }
            return WorldAnimatorController.s_allowedSpeedMultipliers[sliderValue];
        }

        public static int GetPlaybackSliderValue(float playbackSpeed)
        {
            // Compares floats exactly, so the speed must equal a table entry exactly.
            var index = Array.IndexOf(WorldAnimatorController.s_allowedSpeedMultipliers, playbackSpeed);
            if (index == -1)
            {
                throw new InvalidOperationException($"Value {playbackSpeed} not found in {nameof(WorldAnimatorController.s_allowedSpeedMultipliers)}");
            }
            return index;
        }

        public static string GetPlaybackSpeedString(float playbackSpeed)
        {
            // Speeds of 1 and above print as whole numbers, e.g. 2 gives "2x". Smaller speeds
            // print as a reciprocal, e.g. 0.25 gives "1/4x" and 0.5 gives "1/2x".
            var playbackSpeedValue = playbackSpeed >= 1 ? $"{playbackSpeed:F0}" : $"1/{(1/playbackSpeed):F0}";
            return $"{playbackSpeedValue}x";
        }
    }
}
