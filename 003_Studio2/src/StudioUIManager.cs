using System;

/// <summary>
/// The studio UI's shared state and events. Other areas add their members in partial files
/// StudioUIManager.&lt;Area&gt;.cs.
/// </summary>
public static partial class StudioUIManager
{
    public static readonly StudioUIManagerConfig config = new StudioUIManagerConfig();

    /// <summary>Raised while a panel next to the 3D viewport is resized; the argument tells whether it is collapsed.</summary>
    public static event EventHandler<bool> onResizing3dViewport;

    /// <summary>Raised when an actor profile has been saved.</summary>
    public static event EventHandler onSaveActorProfile;

    public static void FireOnResizing3dViewport(bool isCollapsed)
    {
        onResizing3dViewport?.Invoke(null, isCollapsed);
    }

    public static void FireOnSaveActorProfile()
    {
        onSaveActorProfile?.Invoke(null, EventArgs.Empty);
    }

    public static void ClearSelectedProject()
    {
        config.selectedProject.Value = null;
    }
}
