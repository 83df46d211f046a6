using Studio2.Scripts.Managers;

public static partial class StudioUIManager
{
    /// <summary>Which canvas, dashboard panel and library screen the user is on, and the states that block actions.</summary>
    public static readonly UiContextManager uiContextManager = new UiContextManager();
}
