using Studio2.Scripts.Models.Sources.Graph.GraphSettings;

public partial class StudioUIManagerConfig
{
    /// <summary>The graph view's display settings, shared by its drawers.</summary>
    public readonly IGraphSettings graphSettings = new GraphViewSettings();
}
