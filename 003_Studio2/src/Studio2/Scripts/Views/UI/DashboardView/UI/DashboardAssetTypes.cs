/*
 * Dashboard action kinds (create, copy, edit) and dashboard asset kinds (project or scene).
 */
namespace Assets.Studio2.Scripts.Views.UI.DashboardView.UI
{
    public enum ActionType
    {
        CREATE = 0,
        COPY = 1,
        EDIT = 2
    }
    
    public enum DashboardAssetTypes
    {
        PROJECT = 0,
        SCENE = 1
    }
}
