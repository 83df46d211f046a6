// Stand-in for Unity's player loop (the engine's native frame loop): runs Unity's messages on live MonoBehaviours as Unity
// calls them, steps coroutines, carries out Destroy, and ends when Application.Quit is called.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop of the Unity stand-in. <see cref="RunFrame()"/> runs one frame: Start (for behaviours not started yet),
    /// Update, coroutines, LateUpdate, OnGUI, coroutines waiting for the end of the frame, then the pending Destroy calls.
    /// <see cref="RunUntilQuit"/> runs frames until <see cref="Application.Quit()"/> is called.
    /// </summary>
    public static partial class UnityPlayerLoop
    {
        private const float MaximumDeltaTime = 1f / 3f;
        private const float FirstDeltaTime = 0.02f;
        private static readonly SyncList<GameObject> gameObjects = new SyncList<GameObject>();
        private static readonly SyncList<MonoBehaviour> behaviours = new SyncList<MonoBehaviour>();
        private static readonly SyncList<Coroutine> coroutines = new SyncList<Coroutine>();
        private static readonly SyncList<(Object target, float time)> pendingDestroys = new SyncList<(Object, float)>();
        private static readonly SyncList<AsyncOperation> pendingOperations = new SyncList<AsyncOperation>();
        private static readonly ConcurrentDictionary<(Type, string), MethodInfo> messages = new ConcurrentDictionary<(Type, string), MethodInfo>();
        private static readonly UnitySynchronizationContext mainThreadContext = new UnitySynchronizationContext();
        private static float lastFrameRealtime = -1f;
        private static bool quitRequested;

        /// <summary>True once Application.Quit was called and the frame that saw it has ended.</summary>
        public static bool HasQuit { get; private set; }

        /// <summary>Runs one frame; Time.deltaTime is the real time since the previous frame (0.02 s for the first, at most 1/3 s).</summary>
        public static void RunFrame()
        {
            float now = Time.realtimeSinceStartup;
            float delta = lastFrameRealtime < 0f ? FirstDeltaTime : Math.Min(now - lastFrameRealtime, MaximumDeltaTime);
            lastFrameRealtime = now;
            RunFrame(delta);
        }

        /// <summary>
        /// Runs one frame that advances the clock by <paramref name="deltaTime"/> seconds. While it runs, the calling thread is
        /// Unity's main thread: its synchronization context is the main thread's, so an await begun in the frame resumes in
        /// a later frame (after Update and the coroutines), as in Unity.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(mainThreadContext);
            try
            {
                RunFrameOnMainThread(deltaTime);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        private static void RunFrameOnMainThread(float deltaTime)
        {
            double frameStart = Time.realtimeSinceStartupAsDouble;
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.BeginFrame();

            foreach (AsyncOperation operation in pendingOperations.Snapshot())
            {
                pendingOperations.Remove(operation);
                operation.Complete();
            }
            foreach (MonoBehaviour mb in behaviours.Snapshot())
            {
                if (!mb.destroyed && !mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
            // The frame has no fixed-timestep stage, so FixedUpdate is never sent. Unity, by
            // contrast, calls it zero or more times per frame before Update.
            SendToStarted("Update");
            StepCoroutines(false);
            mainThreadContext.ExecuteTasks();
            SendToStarted("LateUpdate");
            UI.LayoutRebuilder.RebuildDirty();
            SendToStarted("OnGUI");
            StepCoroutines(true);
            foreach ((Object target, float time) in pendingDestroys.Snapshot())
            {
                if (time <= Time.time)
                {
                    pendingDestroys.Remove((target, time));
                    DestroyNow(target);
                }
            }
            Unity.Profiling.ProfilerRecorder.EndFrame((long)((Time.realtimeSinceStartupAsDouble - frameStart) * 1e9));
            if (quitRequested && !HasQuit)
            {
                HasQuit = true;
                foreach (MonoBehaviour mb in behaviours.Snapshot())
                {
                    Send(mb, "OnApplicationQuit");
                }
                Application.RaiseQuitting();
            }
        }

        /// <summary>Runs frames until Application.Quit is called, at Application.targetFrameRate (60 when not set).</summary>
        public static void RunUntilQuit()
        {
            while (!HasQuit)
            {
                float start = Time.realtimeSinceStartup;
                RunFrame();
                // A targetFrameRate of zero or less falls back to 60 frames a second here. In a
                // Unity desktop player the default of -1 lets frames run as fast as the platform
                // allows.
                float frame = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
                int rest = (int)((frame - (Time.realtimeSinceStartup - start)) * 1000f);
                if (rest > 0)
                {
                    Thread.Sleep(rest);
                }
            }
        }

        internal static void RequestQuit() => quitRequested = true;

        internal static void Register(GameObject go) => gameObjects.Add(go);

        internal static void CompleteNextFrame(AsyncOperation operation) => pendingOperations.Add(operation);

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in gameObjects.Snapshot())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (Component component in go.components.ToArray())
                {
                    if (!component.destroyed && type.IsInstanceOfType(component))
                    {
                        yield return component;
                    }
                }
            }
        }

        private static MethodInfo FindMessage(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (found != null)
                {
                    break;
                }
            }
            messages[(type, name)] = found;
            return found;
        }

        /// <summary>Calls Unity's message <paramref name="message"/> (public or not) on the behaviour; an exception is logged, as Unity does.</summary>
        private static void Send(MonoBehaviour mb, string message)
        {
            MethodInfo method = FindMessage(mb.GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                object result = method.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null);
                // Any message whose method returns an IEnumerator is started as a coroutine here,
                // Update and OnGUI included. Unity does this only for Start and some event
                // messages, and reports an error for an Update written as a coroutine instead of
                // running it.
                if (result is IEnumerator routine)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>Sends a message to the active and enabled behaviours of a GameObject (as a RectTransform's size change does).</summary>
        internal static void SendToGameObject(GameObject go, string message)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
            {
                if (!mb.destroyed && mb.isActiveAndEnabled)
                {
                    Send(mb, message);
                }
            }
        }

        private static void SendToStarted(string message)
        {
            foreach (MonoBehaviour mb in behaviours.Snapshot())
            {
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled)
                {
                    Send(mb, message);
                }
            }
        }

        private static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (!mb.destroyed && mb.enabled && !mb.onEnableCalled && mb.gameObject.activeInHierarchy)
            {
                mb.onEnableCalled = true;
                Send(mb, "OnEnable");
            }
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                Send(mb, "OnDisable");
            }
        }

        internal static void ComponentAdded(Component component)
        {
            if (component is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                if (mb.gameObject.activeInHierarchy)
                {
                    AwakeAndEnable(mb);
                }
            }
        }

        /// <summary>Awakes and enables the behaviours of a freshly built hierarchy (Instantiate), parents first.</summary>
        internal static void HierarchyAdded(GameObject root)
        {
            List<GameObject> all = Subtree(root);
            foreach (GameObject go in all)
            {
                gameObjects.Add(go);
                behaviours.AddRange(go.components.OfType<MonoBehaviour>());
            }
            foreach (GameObject go in all)
            {
                if (go.activeInHierarchy)
                {
                    foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
                    {
                        AwakeAndEnable(mb);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (behaviour is MonoBehaviour mb && mb.owner != null && mb.owner.activeInHierarchy && !mb.destroyed)
            {
                if (mb.enabled)
                {
                    AwakeAndEnable(mb);
                }
                else
                {
                    Disable(mb);
                }
            }
        }

        internal static List<GameObject> Subtree(GameObject root)
        {
            List<GameObject> result = new List<GameObject> { root };
            for (int i = 0; i < result.Count; i++)
            {
                result.AddRange(result[i].transform.children.Select(c => c.gameObject));
            }
            return result;
        }

        /// <summary>Applies a change of active state or parent and sends Awake/OnEnable/OnDisable where the hierarchy state changed.</summary>
        internal static void ChangeActivation(GameObject root, Action change)
        {
            List<GameObject> all = Subtree(root);
            bool[] before = all.Select(go => go.activeInHierarchy).ToArray();
            change();
            for (int i = 0; i < all.Count; i++)
            {
                GameObject go = all[i];
                bool now = go.activeInHierarchy;
                if (now == before[i])
                {
                    continue;
                }
                foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (mb.destroyed)
                    {
                        continue;
                    }
                    if (now)
                    {
                        AwakeAndEnable(mb);
                    }
                    else
                    {
                        Disable(mb);
                        StopAllCoroutines(mb);
                    }
                }
            }
        }

        internal static void QueueDestroy(Object target, float time) => pendingDestroys.Add((target, time));

        internal static void DestroyNow(Object target)
        {
            if (ReferenceEquals(target, null) || target.destroyed)
            {
                return;
            }
            if (target is GameObject root)
            {
                List<GameObject> all = Subtree(root);
                foreach (GameObject go in all)
                {
                    foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
                    {
                        Disable(mb);
                    }
                }
                foreach (GameObject go in Enumerable.Reverse(all))
                {
                    foreach (Component component in go.components.ToArray())
                    {
                        DestroyComponent(component);
                    }
                    go.destroyed = true;
                    gameObjects.Remove(go);
                }
                root.transform.parent?.children.Remove(root.transform);
                return;
            }
            if (target is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (target is Component single)
            {
                if (single is MonoBehaviour mb)
                {
                    Disable(mb);
                }
                DestroyComponent(single);
                single.owner.components.Remove(single);
                return;
            }
            target.destroyed = true;
        }

        private static void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour mb)
            {
                StopAllCoroutines(mb);
                if (mb.awoken)
                {
                    Send(mb, "OnDestroy");
                }
                behaviours.Remove(mb);
            }
            component.destroyed = true;
        }

        /// <summary>Destroys every object and forgets the pending work, so that a test can start from an empty scene.</summary>
        public static void Reset()
        {
            foreach (GameObject go in gameObjects.Snapshot().Where(g => g.transform.parent == null))
            {
                DestroyNow(go);
            }
            gameObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            pendingOperations.Clear();
            quitRequested = false;
            HasQuit = false;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(owner, routine);
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                coroutine.done = true;
                coroutines.Remove(coroutine);
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in coroutines.Snapshot().Where(c => ReferenceEquals(c.owner, owner)))
            {
                StopCoroutine(coroutine);
            }
        }

        private static void Step(Coroutine coroutine)
        {
            coroutine.waitingFor = null;
            coroutine.steppedFrame = Time.frameCount;
            while (!coroutine.done)
            {
                IEnumerator top = coroutine.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    StopCoroutine(coroutine);
                    return;
                }
                if (!moved)
                {
                    coroutine.stack.Pop();
                    if (coroutine.stack.Count == 0)
                    {
                        StopCoroutine(coroutine);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    coroutine.stack.Push(nested);
                    continue;
                }
                if (current is WaitForSeconds wait)
                {
                    coroutine.resumeTime = Time.time + wait.seconds;
                }
                coroutine.waitingFor = current;
                return;
            }
        }

        private static bool Ready(Coroutine coroutine, bool endOfFrame)
        {
            object waitingFor = coroutine.waitingFor;
            if (waitingFor is WaitForEndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame)
            {
                return false;
            }
            switch (waitingFor)
            {
                case WaitForSeconds _:
                    return Time.time >= coroutine.resumeTime;
                case Coroutine other:
                    return other.done;
                case AsyncOperation operation:
                    return operation.isDone;
                default:
                    return coroutine.steppedFrame != Time.frameCount;
            }
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine coroutine in coroutines.Snapshot())
            {
                if (!coroutine.done && Ready(coroutine, endOfFrame))
                {
                    Step(coroutine);
                }
            }
        }
    }

    /// <summary>A list that the frame loop reads as snapshots while other threads may add to it (Unity forbids that, code does it).</summary>
    internal sealed class SyncList<T>
    {
        private readonly List<T> items = new List<T>();

        internal void Add(T item)
        {
            lock (items)
            {
                items.Add(item);
            }
        }

        internal void AddRange(IEnumerable<T> range)
        {
            lock (items)
            {
                items.AddRange(range);
            }
        }

        internal void Remove(T item)
        {
            lock (items)
            {
                items.Remove(item);
            }
        }

        internal void Clear()
        {
            lock (items)
            {
                items.Clear();
            }
        }

        internal T[] Snapshot()
        {
            lock (items)
            {
                return items.ToArray();
            }
        }
    }
}
