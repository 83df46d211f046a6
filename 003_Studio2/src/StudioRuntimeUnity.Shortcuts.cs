using Studio2.Scripts.Managers.ShortcutsManager;

public partial class StudioRuntimeUnity
{
    /// <summary>The keyboard shortcuts of the running scene (its ShortcutsManager object).</summary>
    public static ShortcutsManager shortcutsManager => ShortcutsManager.instance;
}
