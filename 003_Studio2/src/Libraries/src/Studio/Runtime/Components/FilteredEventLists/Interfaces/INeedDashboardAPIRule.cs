/*
 * A rule that is handed an IDashboardAPI instance through SetDashboardAPI.
 */
using StudioRuntimes.FileAPI.Dashboard;

namespace Studio2.Scripts.FilteredEventLists
{
    public interface INeedDashboardAPIRule
    {
        void SetDashboardAPI(IDashboardAPI dashboardAPI);
    }
}
