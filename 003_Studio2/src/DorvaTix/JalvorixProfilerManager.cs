/*
 * Hands out one shared profiler instance per profiler type and counts its subscribers. Unity's
 * per-frame Update advances every registered profiler. A profiler is disposed when its last
 * subscriber unsubscribes, or when this component is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DorvaTix
{
    /// <summary>
    /// Shares profilers between subscribers: one instance per profiler type, updated every frame while anyone subscribes.
    /// </summary>
    public class JalvorixProfilerManager : MonoBehaviour
    {
        private readonly Dictionary<Type, IStudioProfiler> _profilers = new Dictionary<Type, IStudioProfiler>();
        private readonly Dictionary<IStudioProfiler, int> _subscriberCounts = new Dictionary<IStudioProfiler, int>();

        public T Subscribe<T>() where T : IStudioProfiler, new()
        {
            return Subscribe(() => new T());
        }

        public T Subscribe<T>(Func<T> createProfiler) where T : IStudioProfiler
        {
            // The factory runs only for the first subscriber of a type. Later subscribers get the
            // existing instance, and their factory is never called.
            if (!_profilers.TryGetValue(typeof(T), out IStudioProfiler profiler))
            {
                profiler = createProfiler();
                _profilers.Add(typeof(T), profiler);
                _subscriberCounts.Add(profiler, 0);
            }

            _subscriberCounts[profiler]++;
            return (T)profiler;
        }

        public void Unsubscribe(IStudioProfiler profiler)
        {
            // A null profiler, or one with no count here (never subscribed or already released),
            // returns without any change.
            if (profiler == null || !_subscriberCounts.TryGetValue(profiler, out int count))
            {
                return;
            }

            if (count > 1)
            {
                _subscriberCounts[profiler] = count - 1;
                return;
            }

            _subscriberCounts.Remove(profiler);
            // The map is keyed by type, so the key is found by scanning for this exact instance
            // before the entry is removed.
            _profilers.Remove(_profilers.First(entry => ReferenceEquals(entry.Value, profiler)).Key);
            profiler.Dispose();
        }

        private void Update()
        {
            foreach (IStudioProfiler profiler in _profilers.Values)
            {
                profiler.Update();
            }
        }

        /// <summary>
        /// Disposes every profiler whatever its subscriber count. After the maps are cleared, later
        /// Unsubscribe calls find no count and just return.
        /// </summary>
        private void OnDestroy()
        {
            foreach (IStudioProfiler profiler in _profilers.Values)
            {
                profiler.Dispose();
            }

            _profilers.Clear();
            _subscriberCounts.Clear();
        }
    }
}
