using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using UnityEngine;
using Logger = Entities.Abstractions.Helper.Logger;
using Object = UnityEngine.Object;

/// <summary>
/// Hands work from any thread to the main (frame) thread: queued actions run in the Update of the next frame
/// whose unscaled time has reached their delay. A failing action is logged and does not stop the others.
/// </summary>
public static class AsyncThread
{
    private static readonly ILogger s_logger = Logger.GetLogger<Runner>();
    private static readonly object s_lock = new object();
    private static readonly List<QueuedAction> s_queue = new List<QueuedAction>();
    private static readonly List<string> s_uniqueKeys = new List<string>();
    private static readonly Dictionary<string, Action> s_uniqueActions = new Dictionary<string, Action>();
    private static Runner s_runner;
    private static float s_now;

    /// <summary>
    /// When set, actions run at once on the calling thread instead of being queued.
    /// </summary>
    public static bool ForceRunOnSameThreadForDebugging;

    /// <param name="delay">Seconds (unscaled) to wait before running the action.</param>
    /// <param name="key">Name of the action in the log if it fails.</param>
    public static void RunOnMainThread(Action action, float delay = 0f, string key = null)
    {
        if (ForceRunOnSameThreadForDebugging)
        {
            Run(action, key);
            return;
        }

        lock (s_lock)
        {
            EnsureRunner();
            s_queue.Add(new QueuedAction(action, s_now + delay, key));
        }
    }

    /// <summary>
    /// Runs the action on the next frame; an action queued earlier under the same key that has not run yet is
    /// replaced, so repeated requests in one frame run once.
    /// </summary>
    public static void RunUniqueActionOnMainThread(string key, Action action)
    {
        if (ForceRunOnSameThreadForDebugging)
        {
            Run(action, key);
            return;
        }

        lock (s_lock)
        {
            EnsureRunner();
            if (!s_uniqueActions.ContainsKey(key))
            {
                s_uniqueKeys.Add(key);
            }
            s_uniqueActions[key] = action;
        }
    }

    /// <summary>
    /// Calls a handler that was added to an event after what the event tells had happened, on the next frame (once the
    /// scene of the panel that added it is awake, as the event would have reached it), if it is still added then.
    /// </summary>
    public static void RunOnMainThreadIfStillAdded(Func<Delegate> handlers, Delegate handler, Action call)
    {
        RunOnMainThread(() =>
        {
            if (handlers()?.GetInvocationList().Contains(handler) == true)
                call();
        });
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void CreateRunnerOnMainThread()
    {
        lock (s_lock)
        {
            EnsureRunner();
        }
    }

    /// <summary>Creates the runner where there is none; the clock is read with it, as both need the main thread.</summary>
    private static void EnsureRunner()
    {
        if (s_runner != null) return;

        s_now = Time.unscaledTime;

        var gameObject = new GameObject(nameof(AsyncThread)) { hideFlags = HideFlags.HideAndDontSave };
        Object.DontDestroyOnLoad(gameObject);
        s_runner = gameObject.AddComponent<Runner>();
    }

    private static void RunDueActions()
    {
        var toRun = new List<QueuedAction>();
        lock (s_lock)
        {
            var now = s_now = Time.unscaledTime;
            for (int i = 0; i < s_queue.Count; i++)
            {
                if (s_queue[i].dueTime <= now)
                {
                    toRun.Add(s_queue[i]);
                    s_queue.RemoveAt(i--);
                }
            }
            foreach (var key in s_uniqueKeys)
            {
                toRun.Add(new QueuedAction(s_uniqueActions[key], now, key));
            }
            s_uniqueKeys.Clear();
            s_uniqueActions.Clear();
        }

        foreach (var queued in toRun)
        {
            Run(queued.action, queued.key);
        }
    }

    private static void Run(Action action, string key)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            s_logger.Error(e, "Main-thread action {Key} failed", key ?? action.Method.Name);
        }
    }

    private readonly struct QueuedAction
    {
        public readonly Action action;
        public readonly float dueTime;
        public readonly string key;

        public QueuedAction(Action action, float dueTime, string key)
        {
            this.action = action;
            this.dueTime = dueTime;
            this.key = key;
        }
    }

    private class Runner : MonoBehaviour
    {
        private void Update()
        {
            RunDueActions();
        }
    }
}
