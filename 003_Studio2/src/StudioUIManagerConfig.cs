using GarmeDor.models;

/// <summary>
/// The UI state shared by the studio's panels (<see cref="StudioUIManager.config"/>). Other areas add their
/// members in partial files StudioUIManagerConfig.&lt;Area&gt;.cs.
/// </summary>
public partial class StudioUIManagerConfig
{
    public readonly EventVariable<RmpTeam> selectedTeam = new EventVariable<RmpTeam>();
    public readonly EventVariable<RmpProject> selectedProject = new EventVariable<RmpProject>();
    public readonly EventVariable<bool> isRendering3DLines = new EventVariable<bool>(true);
    public readonly EventVariable<bool> isHovering3DViewport = new EventVariable<bool>(false);

    public void OnSceneLoaded()
    {
        isHovering3DViewport.Value = false;
    }

    public void OnSceneUnloaded()
    {
        isHovering3DViewport.Value = false;
    }
}
