using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.FilteredEventLists;
using Studio2.Scripts.Models;
using StudioRuntimes.FileAPI.Dashboard;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    /// <summary>The Projects panel's tiles of the selected team's projects, listed through the team projects rule.</summary>
    public class DashboardProjectManager : EntryGenericInstancer<DashboardProjectEntry>
    {
        [StudioInject(StudioInjectionKey.DashboardAPI)]
        private readonly IDashboardAPI _dashboardAPI;

        protected override void Awake()
        {
            filterRuleType = RuleType.DashboardTeamProjects;
            base.Awake();
            SetDataSource(_dashboardAPI.dashboardData.projects);
        }
    }
}
