/*
 * Checks how the playback head throttles its slider. The first slider move raises
 * onAnimationTimeUpdated, and later moves are ignored until SetSliderValue reports the animator's
 * time. A pointer press raises onPlaybackHeadClicked and asks again for the slider's current
 * value.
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
        public void Scrubbing_asks_for_one_time_per_animator_update_and_a_click_is_told_and_asks_again()
        {
            // The object stays inactive until the head's slider field is set, and only then is it
            // activated.
            var headObject = UnityHost.NewInactive("PlaybackHead");
            var slider = headObject.AddComponent<Slider>();
            var head = headObject.AddComponent<PlaybackHead>();
            UnityHost.SetField(head, "slider", slider);
            headObject.SetActive(true);
            UnityPlayerLoop.RunFrame(0.02f);
            // Handlers are attached only after a first frame, so nothing raised while the head
            // starts up is counted.
            var requested = new List<float>();
            var clicks = 0;
            head.onAnimationTimeUpdated += (_, time) => requested.Add(time);
            head.onPlaybackHeadClicked += (_, _) => clicks++;

            slider.value = 0.25f;
            slider.value = 0.5f;                     // the animator has not answered yet: not asked again
            Assert.Equal(new List<float> { 0.25f }, requested);

            head.SetSliderValue(0.25f);              // the panel follows the animator's time
            slider.value = 0.75f;
            Assert.Equal(new List<float> { 0.25f, 0.75f }, requested);

            head.SetSliderValue(0.75f);
            // Once 0.75 has been confirmed, the click asks for the slider's current value again,
            // so the last request equals the last confirmed time.
            head.OnPointerDown(new PointerEventData(null));
            Assert.Equal(1, clicks);
            Assert.Equal(0.75f, requested[^1]);
            Object.DestroyImmediate(headObject);
        }
    }
}
