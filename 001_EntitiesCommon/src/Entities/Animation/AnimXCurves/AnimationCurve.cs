/*
 * Stores keys as two parallel lists, times and values, kept sorted by time so that binary search
 * finds a key or the place to insert it. AddKey and RemoveKeyAt change both lists together. This
 * keeps each value at the index of its time, including in the saved "times" and "values" arrays.
 * Evaluate finds the two keys around a time and passes them, with a 0–1 factor, to the subclass's
 * Interpolate.
 */
using System;
using System.Collections.Generic;
using EntityTypes;
using Entities.Helper;
using Newtonsoft.Json;

namespace Entities.Animation.AnimXCurves
{
    /// <summary>Keys sorted by time; a value between two keys is interpolated, outside the keys the end key holds.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class AnimationCurve<T> : IAnimationCurve
    {
        [JsonProperty("times")]
        private readonly List<TimeLong> _times = new List<TimeLong>();

        [JsonProperty("values")]
        private readonly List<T> _values = new List<T>();

        public int keyCount => _times.Count;

        public TimeLong GetKeyTime(int index) => _times[index];

        public T GetKeyValue(int index) => _values[index];

        public TimeRangeLong GetRange() => keyCount == 0
            ? new TimeRangeLong(TimeLong.zero, TimeLong.zero)
            : new TimeRangeLong(_times[0], _times[keyCount - 1]);

        /// <summary>Adds a key, or replaces the value of the key already at that time.</summary>
        public void AddKey(TimeLong time, T value)
        {
            // A negative result is the bitwise complement of the insertion index: with times 0, 10
            // and 20, adding 15 yields ~2 and inserts at index 2, keeping both lists sorted.
            var index = _times.BinarySearch(time);
            if (index >= 0)
            {
                _values[index] = value;
                return;
            }

            index = ~index;
            _times.Insert(index, time);
            _values.Insert(index, value);
        }

        /// <summary>The index of the key at exactly that time, or -1.</summary>
        public int FindKey(TimeLong time)
        {
            var index = _times.BinarySearch(time);
            return index >= 0 ? index : -1;
        }

        public void RemoveKeyAt(int index)
        {
            _times.RemoveAt(index);
            _values.RemoveAt(index);
        }

        public T Evaluate(TimeLong time)
        {
            if (keyCount == 0)
                throw new InvalidOperationException("The curve has no keys.");

            var index = _times.BinarySearch(time);
            if (index >= 0)
                return _values[index];

            index = ~index;
            // Index 0 means the time lies before the first key and keyCount means it lies after
            // the last; either way the nearest end value holds.
            if (index == 0)
                return _values[0];
            if (index == keyCount)
                return _values[keyCount - 1];

            var t0 = _times[index - 1];
            var t1 = _times[index];
            // With keys at 10 and 20 and a time of 15, the factor is 5/10 = 0.5; the ratio is
            // taken in double and then cast to float.
            var factor = (float)((time - t0).ticks / (double)(t1 - t0).ticks);
            return Interpolate(_values[index - 1], _values[index], factor);
        }

        protected abstract T Interpolate(T from, T to, float factor);
    }
}
