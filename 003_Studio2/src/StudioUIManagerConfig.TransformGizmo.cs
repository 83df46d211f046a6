using Studio2.Scripts.Controllers.TransformGizmo;

public partial class StudioUIManagerConfig
{
    /// <summary>Whether the transform gizmo moves along the selected entity's own axes or the world's.</summary>
    public readonly EventVariable<TransformControllerSpace> transformControllerSpace = new EventVariable<TransformControllerSpace>(TransformControllerSpace.Local);
    /// <summary>The transform tool the user has chosen; with Select no gizmo is shown.</summary>
    public readonly EventVariable<TransformControllerState> transformControllerState = new EventVariable<TransformControllerState>(TransformControllerState.Select);
}
