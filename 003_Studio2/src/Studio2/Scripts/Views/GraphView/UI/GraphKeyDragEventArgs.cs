using System;
using EntityTypes;

namespace Studio2.Scripts.Views.GraphView.UI
{
    /// <summary>How far the dragged keys have moved since the drag started, in time and in value.</summary>
    public class GraphKeyDragEventArgs : EventArgs
    {
        public TimeLong timeOffset { get; }
        public float valueOffset { get; }

        public GraphKeyDragEventArgs(TimeLong timeOffset, float valueOffset)
        {
            this.timeOffset = timeOffset;
            this.valueOffset = valueOffset;
        }
    }
}
