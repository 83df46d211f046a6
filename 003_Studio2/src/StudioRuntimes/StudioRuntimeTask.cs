using System;

namespace StudioRuntimes
{
    /// <summary>A long-running piece of work shown in the progress list; it is the progress sink of the work it stands for.</summary>
    public class StudioRuntimeTask : IProgress<float>
    {
        public event EventHandler<float> onProgressChanged;

        public string title { get; }
        public StudioRuntimeTaskId id { get; }
        public float progress { get; private set; }

        public StudioRuntimeTask(string title, StudioRuntimeTaskId id)
        {
            this.title = title;
            this.id = id;
        }

        public void Report(float value)
        {
            progress = Math.Clamp(value, 0f, 1f);
            onProgressChanged?.Invoke(this, progress);
        }
    }
}
