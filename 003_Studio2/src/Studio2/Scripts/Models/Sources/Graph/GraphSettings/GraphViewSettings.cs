using System;

namespace Studio2.Scripts.Models.Sources.Graph.GraphSettings
{
    /// <summary>
    /// The graph view's display settings. The first commit reads none of them yet, so it holds only the change event
    /// the drawers listen to.
    /// </summary>
    public class GraphViewSettings : IGraphSettings
    {
        public event EventHandler onValueChanged;
    }
}
