using Assets.Studio2.Scripts.Views.SceneView;

public partial class StudioUIManagerConfig
{
    /// <summary>The locomotion filter of the clip shown in the timeline (set by the LACS timeline presenter).</summary>
    public readonly EventVariable<LocomotionFilterArgs> ClipLocomotionFilter = new EventVariable<LocomotionFilterArgs>(new LocomotionFilterArgs());
}
