/*
 * Maps each animated path to a single curve. Each curve is stored with its runtime type name so
 * that different curve classes come back from JSON as they were.
 */
using System.Collections.Generic;
using Entities.Animation.AnimXCurves;
using Newtonsoft.Json;

namespace Entities.Animation.Actions
{
    /// <summary>The curves of an action by animated path ("bone/property").</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CurveSet
    {
        [JsonProperty("curves", ItemTypeNameHandling = TypeNameHandling.Auto)]
        private readonly Dictionary<string, IAnimationCurve> _curves = new Dictionary<string, IAnimationCurve>();

        public IEnumerable<string> paths => _curves.Keys;

        public int Count => _curves.Count;

        public IAnimationCurve GetBaseCurve(string path) => _curves.TryGetValue(path, out var curve) ? curve : null;

        public T GetOrAddCurve<T>(string path) where T : IAnimationCurve, new()
        {
            // An existing curve is cast to T, so asking for a path that holds a curve of another
            // type throws InvalidCastException instead of replacing it.
            if (_curves.TryGetValue(path, out var curve))
                return (T)curve;

            var newCurve = new T();
            _curves[path] = newCurve;
            return newCurve;
        }
    }
}
