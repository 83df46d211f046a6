using System;

namespace Studio2.Scripts.Views.GraphView.ComputeShaders
{
    /// <summary>
    /// Work for a <see cref="ThreadQueue"/>: <see cref="action"/> runs on a worker thread, <see cref="beforeAction"/>
    /// and <see cref="callback"/> are handed to the main thread.
    /// </summary>
    public class ThreadedTask
    {
        public Action beforeAction;
        public Action action;
        public Action callback;
    }
}
