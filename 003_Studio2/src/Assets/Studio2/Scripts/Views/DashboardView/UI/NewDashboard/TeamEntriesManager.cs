/*
 * Lists the user's teams from the team API as selectable entries, filtered by
 * HideSelectedTeamRule, and turns a selection into a team change request.
 */
using Entities.Helper;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.FilteredEventLists.Rules;
using Studio2.Scripts.Models;
using GarmeDor.models;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    public class TeamEntriesManager : SelectListFilteredGenericInstancer<GenericTeamEntry, HideSelectedTeamRule>
    {
        [StudioInject(StudioInjectionKey.ICommercialManager)]
        private readonly StudioRuntimes.Managers.ICommercialManager _commercialManager;
        
        [StudioInject(StudioInjectionKey.TeamAPI)]
        private readonly StudioRuntimes.FileAPI.Team.ITeamAPI _teamAPI;
        
        protected override void Awake()
        {
            base.Awake();
            // The entry source is the teams list read once in Awake; later team switches only
            // re-run the filter over it.
            SetDataSource(_teamAPI.rootData.teams);
            _teamAPI.onTeamChanged += TeamAPI_onTeamChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _teamAPI.onTeamChanged -= TeamAPI_onTeamChanged;
        }

        /// <summary>
        /// Each new entry receives the commercial manager so it can look up its own plan name.
        /// </summary>
        protected override void OnEntryToBeCreated(GenericTeamEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.Initialize(_commercialManager);
        }

        protected override void OnEntrySelected(GenericTeamEntry entry)
        {
            if(entry.value.team_id == _teamAPI.selectedTeamId)
            {
                return; //If the team is the same as the current one don't trigger 
            }

            // The change request runs without being awaited, and the list updates only when the
            // team API later raises onTeamChanged.
            TaskHelper.FireAndForgetExecute(StudioRuntimeUnity.RequestTeamChange(entry.value.team_id));
        }

        private void TeamAPI_onTeamChanged(object sender, StudioRuntimes.FileAPI.Team.TeamChangedEventArgs e)
        {
            FilterDataSource(); //Refresh the item list because only the filtered list is getting used to display.
        }
    }
}
