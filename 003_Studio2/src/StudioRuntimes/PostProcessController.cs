/*
 * Collects, per animation layer, the time ranges that need post-processing and passes them to each
 * layer's RequestChange, either at once or later, when playback is stopped. Requests for the same
 * layer merge until they are processed. The lock guards the pending map, and onPendingChanged
 * fires when a deferred request makes the map non-empty, or after a batch has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Animation.Layers;
using Entities.Helper;
using Entities.Persistence;
using EntityTypes;

namespace StudioRuntimes
{
    public class PostProcessController : IPostProcessController
    {
        private readonly World _world;
        private readonly object _lock = new object();
        /// <summary>
        /// One entry per layer, holding every range requested for it since the last pass.
        /// </summary>
        private readonly Dictionary<BaseLayer, TimeRangeLong> _pending = new Dictionary<BaseLayer, TimeRangeLong>();

        public event EventHandler onPendingChanged;

        public bool HasPendingChanges
        {
            get
            {
                lock (_lock)
                    return _pending.Count > 0;
            }
        }

        public PostProcessController(World world)
        {
            _world = world;
        }

        public void ChangeRequest(BaseLayer layer, TimeRangeLong range, bool processNow = true)
        {
            // A zero-to-zero range stands for the whole layer, so it becomes the layer's own
            // range.
            if (range.start == TimeLong.zero && range.end == TimeLong.zero)
                range = layer.range;

            bool wasPending;
            lock (_lock)
            {
                wasPending = _pending.Count > 0;
                // A second request for a layer before processing widens its entry by union instead
                // of replacing it.
                _pending[layer] = _pending.TryGetValue(layer, out var existing) ? existing.Union(range) : range;
            }

            if (processNow)
                ProcessPending();
            else if (!wasPending)
                onPendingChanged?.Invoke(this, EventArgs.Empty);
        }

        public void RestartAllLayers()
        {
            foreach (var layer in _world.animation.sceneAnimationClips.SelectMany(c => c.GetClips()).SelectMany(c => c.GetLayers()))
                ChangeRequest(layer, layer.range, false);

            ProcessPending();
        }

        public void CurrentTimeChanged(TimeLong time, bool isPlaying)
        {
            // During playback, requests wait for a time change with playback stopped.
            if (!isPlaying)
                ProcessPending();
        }

        private void ProcessPending()
        {
            List<KeyValuePair<BaseLayer, TimeRangeLong>> work;
            lock (_lock)
            {
                // The map is copied and cleared under the lock and RequestChange runs outside it,
                // so a request made during processing goes into the emptied map for a later pass.
                work = _pending.ToList();
                _pending.Clear();
            }

            foreach (var item in work)
                item.Key.RequestChange(item.Value);

            if (work.Count > 0)
                onPendingChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
