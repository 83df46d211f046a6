using Studio2.Scripts.Managers;

public static partial class StudioUIManager
{
    /// <summary>The UI context: which view is shown and the states that block actions (recording, calibration...).</summary>
    public static readonly UiContextManager uiContextManager = new UiContextManager();
}
