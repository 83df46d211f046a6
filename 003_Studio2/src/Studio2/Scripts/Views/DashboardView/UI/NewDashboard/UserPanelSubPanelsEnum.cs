/*
 * User panel sub-views: the main panel, which is 0 and the default, or team selection.
 */
namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
	public enum UserPanelSubPanelsEnum
	{
		MAIN_PANEL = 0,
		TEAM_SELECTION_PANEL = 1
	}
}
