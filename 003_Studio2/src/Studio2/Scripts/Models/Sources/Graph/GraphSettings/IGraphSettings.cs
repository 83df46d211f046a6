using System;

namespace Studio2.Scripts.Models.Sources.Graph.GraphSettings
{
    /// <summary>The graph view's display settings; graph drawers paint again when they change.</summary>
    public interface IGraphSettings
    {
        /// <summary>
        /// Carries no detail of the change; handlers re-read all settings.
        /// </summary>
        event EventHandler onValueChanged;
    }
}
