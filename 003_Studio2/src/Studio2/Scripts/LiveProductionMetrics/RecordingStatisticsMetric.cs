/*
 * Counts the frames each of the scene's live actions reports between Initiate and the end of
 * recording, and times the span with a stopwatch. Initiate attaches a handler to every live
 * action, and StopMeasuring detaches them and stops the clock. CompleteAndPost stops measuring,
 * derives per-input frame rates and posts one event. Abort stops without posting. Either one
 * leaves the metric finished, so a later CompleteAndPost posts nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.ClipPlayer;
using Entities.Persistence;
using EntityTypes.LiveInputFrames;
using GarmeDor.models.ValueObjects;

namespace Studio2.Scripts.LiveProductionMetrics
{
    /// <summary>
    /// The frames each live input of the scene delivered while recording, and the frame rates they make; posted with
    /// the recorded clip, or not at all when the recording is aborted.
    /// </summary>
    public class RecordingStatisticsMetric : BaseLiveProductionMetric
    {
        private const string EVENT_NAME = "recordingstatistics_event";
        private const int EVENT_VERSION = 1;

        private readonly Dictionary<BaseLiveAction, int> _framesByInput = new Dictionary<BaseLiveAction, int>();
        private readonly Stopwatch _stopWatch = new Stopwatch();
        private SceneId _sceneId;
        private bool _isFinished;

        public RecordingStatisticsMetric(Dictionary<string, object> baseProperties) : base(baseProperties)
        {
        }

        public void Initiate(SceneId sceneId, World world)
        {
            _sceneId = sceneId;
            foreach (var liveAction in world.animation.sceneLiveActions)
            {
                // Each input starts at zero, so an input that delivers no frames still counts,
                // with a rate of 0 that lowers the minimum.
                _framesByInput[liveAction] = 0;
                liveAction.onFrameReceived += LiveAction_onFrameReceived;
            }
            _stopWatch.Start();
        }

        public void StopMeasuring()
        {
            foreach (var liveAction in _framesByInput.Keys)
                liveAction.onFrameReceived -= LiveAction_onFrameReceived;
            _stopWatch.Stop();
        }

        public Task CompleteAndPost(IClipPlayer recordedClip)
        {
            if (_isFinished)
                return Task.CompletedTask;

            // Stopping first freezes the elapsed time and the counts before they are read, and
            // marks the metric finished.
            Abort();
            var seconds = _stopWatch.Elapsed.TotalSeconds;
            // Example: after 10 s, inputs with 300 and 250 frames give rates of 30 and 25, so
            // avg_frame_rate is 27.5, min_frame_rate is 25 and frame_count is 550. A zero elapsed
            // time gives a rate of 0 instead of dividing by zero.
            var frameRates = _framesByInput.Values.Select(frames => seconds > 0 ? frames / seconds : 0).ToList();
            var properties = GetBaseProperties();
            properties.Add("time_ms", _stopWatch.Elapsed.TotalMilliseconds);
            properties.Add("scene_id", _sceneId);
            properties.Add("clip_id", recordedClip?.guid.ToString());
            properties.Add("no_live_inputs", _framesByInput.Count);
            properties.Add("frame_count", _framesByInput.Values.Sum());
            properties.Add("avg_frame_rate", frameRates.Count > 0 ? frameRates.Average() : 0);
            properties.Add("min_frame_rate", frameRates.Count > 0 ? frameRates.Min() : 0);
            return PostEvent(EVENT_NAME, EVENT_VERSION, properties);
        }

        /// <summary>Stops measuring; nothing is posted.</summary>
        public void Abort()
        {
            StopMeasuring();
            _isFinished = true;
        }

        private void LiveAction_onFrameReceived(object sender, LiveInputFrame frame)
        {
            // The lock keeps increments from being lost if frames arrive on several threads at
            // once.
            lock (_framesByInput)
                _framesByInput[(BaseLiveAction)sender]++;
        }
    }
}
