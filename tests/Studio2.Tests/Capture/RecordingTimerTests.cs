/*
 * Runs a LocalTimer through the frame loop as a stopwatch with a one-second warning. It checks the
 * elapsed time and its text, that the warning fires once, and that stopping resets both to zero.
 */
using System.Collections.Generic;
using Studio2.Tests.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.Capture
{
    [Collection("Unity")]
    public class RecordingTimerTests
    {
        [Fact]
        public void The_recording_timer_warns_once_at_the_recommended_length_and_stopping_resets_it()
        {
            var timerObject = UnityHost.NewInactive("RecordingTimer");
            var timer = timerObject.AddComponent<LocalTimer>();
            timer.currentTimeText = timerObject.AddComponent<TextMeshProUGUI>();
            timerObject.SetActive(true);
            var warnings = new List<float>();
            timer.onSecondsTimerReached += (_, at) => warnings.Add(at);
            // A first 0.5 s frame runs before the stopwatch starts, and the asserted 1.25 s shows
            // that this time is not counted.
            UnityPlayerLoop.RunFrame(0.5f);

            timer.SetTimerEvent(1f);                 // as RecordingPanel does when the recording starts
            timer.SetStopwatch(true);                // the panel's SetRecordingTimer binding
            // Five 0.25 s frames give 1.25 s, and the 1 s warning is crossed once, on the fourth
            // frame.
            for (int i = 0; i < 5; i++)
            {
                UnityPlayerLoop.RunFrame(0.25f);
            }

            Assert.Equal(1.25f, timer.currentTime, 3);
            // 1.25 s shows as 00:01:25, so the last field counts hundredths of a second.
            Assert.Equal("00:01:25", timer.currentTimeText.text);
            Assert.Equal(new List<float> { 1f }, warnings);

            timer.SetStopwatch(false);
            UnityPlayerLoop.RunFrame(0.25f);
            Assert.Equal(0f, timer.currentTime);
            Assert.Equal("00:00:00", timer.currentTimeText.text);
            Object.DestroyImmediate(timerObject);
        }
    }
}
