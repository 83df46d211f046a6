using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.FilteredEventLists;
using Studio2.Scripts.Models;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Login;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    /// <summary>
    /// The dashboard's view of the team the user works in: instantiated for the selected team (anew after a team
    /// switch), its scene tiles set up with the runtime's dashboard and team APIs, the signed-in user and the team's scenes.
    /// </summary>
    public class DashboardSelectedTeamInstancer : EntryGenericInstancer<GenericTeamEntry>
    {
        [StudioInject(StudioInjectionKey.ILoginAPI)]
        private readonly ILoginAPI _loginAPI;

        [StudioInject(StudioInjectionKey.TeamAPI)]
        private readonly ITeamAPI _teamAPI;

        [StudioInject(StudioInjectionKey.DashboardAPI)]
        private readonly IDashboardAPI _dashboardAPI;

        protected override void Awake()
        {
            filterRuleType = RuleType.SelectedTeam;
            base.Awake();
            SetDataSource(_teamAPI.rootData.teams);
            _teamAPI.onTeamChanged += TeamAPI_onTeamChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _teamAPI.onTeamChanged -= TeamAPI_onTeamChanged;
        }

        protected override void OnEntryToBeCreated(GenericTeamEntry entry)
        {
            entry.gameObject.GetComponentInChildren<DashboardSceneManager>(true)?.Initialize(_dashboardAPI, _teamAPI, _loginAPI.user,
                _dashboardAPI.dashboardData.scenes);
        }

        private void TeamAPI_onTeamChanged(object sender, TeamChangedEventArgs e)
        {
            FilterDataSource();
        }
    }
}
