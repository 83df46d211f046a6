using System;
using System.Collections.Generic;
using UnityEngine;

namespace Studio2.Scripts.Views.GraphView.ComputeShaders
{
    /// <summary>
    /// A behaviour whose worker threads hand actions back to it: they run, in order, in its next Update.
    /// </summary>
    public abstract class Threadable : MonoBehaviour
    {
        private readonly List<Action> _mainThreadActions = new List<Action>();

        protected virtual void Awake()
        {
        }

        protected void AddTaskToMainThread(Action action)
        {
            lock (_mainThreadActions)
            {
                _mainThreadActions.Add(action);
            }
        }

        protected virtual void Update()
        {
            Action[] actions;
            lock (_mainThreadActions)
            {
                if (_mainThreadActions.Count == 0) return;
                actions = _mainThreadActions.ToArray();
                _mainThreadActions.Clear();
            }
            foreach (var action in actions)
            {
                action();
            }
        }
    }
}
