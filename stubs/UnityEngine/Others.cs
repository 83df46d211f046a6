// Stand-in for small Unity modules the first commit touches: UnityEngine.Rendering.OnDemandRendering,
// UnityEngine.Pool.ObjectPool, UnityEngine.CrashReportHandler,
// Unity.Mathematics.math, and the namespaces imported with nothing used from them (UIElements, LowLevel, PlayerLoop).
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public static partial class OnDemandRendering
    {
        public static int renderFrameInterval { get; set; } = 1;
    }
}

namespace UnityEngine.Pool
{
    /// <summary>A stack of released objects handed out again by Get before new ones are created.</summary>
    public partial class ObjectPool<T> where T : class
    {
        private readonly Stack<T> pool = new Stack<T>();
        private readonly Func<T> createFunc;
        private readonly Action<T> actionOnGet;
        private readonly Action<T> actionOnRelease;
        private readonly Action<T> actionOnDestroy;
        private readonly bool collectionCheck;
        private readonly int maxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null,
            bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            this.createFunc = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
            this.actionOnGet = actionOnGet;
            this.actionOnRelease = actionOnRelease;
            this.actionOnDestroy = actionOnDestroy;
            this.collectionCheck = collectionCheck;
            // defaultCapacity is ignored and maxSize is stored unchecked, while Unity's ObjectPool
            // uses defaultCapacity as the stack's starting capacity and throws ArgumentException
            // when maxSize is 0 or less.
            this.maxSize = maxSize;
        }

        public int CountAll { get; private set; }

        public T Get()
        {
            T element;
            if (pool.Count == 0)
            {
                element = createFunc();
                CountAll++;
            }
            else
            {
                element = pool.Pop();
            }
            actionOnGet?.Invoke(element);
            return element;
        }

        public void Release(T element)
        {
            if (collectionCheck && pool.Contains(element))
            {
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            }
            actionOnRelease?.Invoke(element);
            if (pool.Count < maxSize)
            {
                pool.Push(element);
            }
            else
            {
                CountAll--;
                actionOnDestroy?.Invoke(element);
            }
        }
    }
}

namespace UnityEngine.CrashReportHandler
{
    /// <summary>Unity's crash reporting; the stand-in sends no crash reports, it only keeps the metadata they would carry.</summary>
    public static partial class CrashReportHandler
    {
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> s_userMetadata = new();

        public static void SetUserMetadata(string key, string value)
        {
            s_userMetadata[key] = value;
        }

        public static string GetUserMetadata(string key)
        {
            return s_userMetadata.TryGetValue(key, out string value) ? value : null;
        }
    }
}

namespace Unity.Mathematics
{
#pragma warning disable CS8981 // Unity.Mathematics names its class in lower case
    public static partial class math
    {
        /// <summary>Maps x from the range [a, b] to the range [c, d].</summary>
        public static float remap(float a, float b, float c, float d, float x) => c + (x - a) / (b - a) * (d - c);
    }
#pragma warning restore CS8981
}

namespace UnityEngine.UIElements
{
    internal static class UIElementsNamespace
    {
    }
}

namespace UnityEngine.LowLevel
{
    internal static class LowLevelNamespace
    {
    }
}

namespace UnityEngine.PlayerLoop
{
    internal static class PlayerLoopNamespace
    {
    }
}
