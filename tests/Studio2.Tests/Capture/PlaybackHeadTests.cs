/*
 * Checks that the playback head reports only slider changes made during a frame as time requests,
 * and reports a pointer press as a click. The head is built inactive so its private slider field
 * can be set before it wakes, then activated and run for one frame. Only after that are handlers
 * attached, so the requested list and click count start empty.
 */
using System.Collections.Generic;
using Studio2.Scripts.Views.PlaybackView.UI;
using Studio2.Tests.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Studio2.Tests.Capture
{
    [Collection("Unity")]
    public class PlaybackHeadTests
    {
        [Fact]
        public void Scrubbing_asks_for_each_dragged_time_the_animator_setting_the_slider_asks_for_none_and_a_click_is_told_and_asks_again()
        {
            var headObject = UnityHost.NewInactive("PlaybackHead");
            var slider = headObject.AddComponent<Slider>();
            var head = headObject.AddComponent<PlaybackHead>();
            UnityHost.SetField(head, "slider", slider);
            headObject.SetActive(true);
            // One frame runs before the handlers are attached, so nothing raised while the head
            // starts up is counted.
            UnityPlayerLoop.RunFrame(0.02f);
            var requested = new List<float>();
            var clicks = 0;
            head.onAnimationTimeUpdated += (_, time) => requested.Add(time);
            head.onPlaybackHeadClicked += (_, _) => clicks++;

            UnityHost.InFrame(() => slider.value = 0.25f);   // dragged while paused: every step seeks
            UnityHost.InFrame(() => slider.value = 0.5f);
            Assert.Equal(new List<float> { 0.25f, 0.5f }, requested);

            // SetSliderValue(0.6) adds no entry, and the drag to 0.75 adds exactly one, so the
            // list grows from two entries to three.
            head.SetSliderValue(0.6f);               // the panel follows the animator's time: no seek back
            UnityHost.InFrame(() => slider.value = 0.75f);
            Assert.Equal(new List<float> { 0.25f, 0.5f, 0.75f }, requested);

            head.SetSliderValue(0.75f);
            head.OnPointerDown(new PointerEventData(null));
            Assert.Equal(1, clicks);
            // The last requested time equals the slider's value at the moment of the click, 0.75.
            Assert.Equal(0.75f, requested[^1]);
            Object.DestroyImmediate(headObject);
        }
    }
}
