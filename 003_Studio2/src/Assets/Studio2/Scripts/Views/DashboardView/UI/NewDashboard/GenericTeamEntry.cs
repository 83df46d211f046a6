/*
 * Shows one team in a selectable list with its name and plan name. Initialize stores the
 * commercial manager and fetches the plan type for the entry's team_id, so value must be set
 * first. TeamPlanName stays null until that lookup finishes and the bindings are refreshed.
 */
using Entities.Extensions;
using StudioRuntimes.Managers;
using GarmeDor.models;
using Studio2.Scripts.Models;
using System.Threading.Tasks;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    public class GenericTeamEntry : SelectedListDataViewEntryWithProperty<RmpTeam>
    {
        private ICommercialManager _commercialManager;
        
        public async void Initialize(ICommercialManager commercialManager)
        {
            _commercialManager = commercialManager;
            await SetTeamData();
        }
        
        public async Task SetTeamData()
        {
            RmpPlanType teamStudioPlanType = await _commercialManager.GetTeamStudioPlanType(value.team_id);
            TeamPlanName = teamStudioPlanType.GetDescription();
            RaiseOnValueChanged();
        }
        
        public override string displayName => value?.name;

        public string TeamPlanName { get; private set; }
        public bool IsSelected => isSelected;
    }
}
