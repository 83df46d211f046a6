using GarmeDor.models;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    /// <summary>A dashboard tile of one of the team's projects: clicked, it opens the project's panel with its scenes.</summary>
    public class DashboardProjectEntry : DataViewEntryWithProperty<RmpProject>
    {
        protected override string ViewName => value.name;

        public string ProjectName => value.name;

        public void OpenProject()
        {
            StudioUIManager.config.selectedProject.Value = value;
            StudioUIManager.uiContextManager.SetDashboardPanel(DashboardPanelsEnum.SingleProject);
        }
    }
}
