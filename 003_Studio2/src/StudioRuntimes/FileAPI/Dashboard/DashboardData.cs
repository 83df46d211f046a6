using Entities.Abstractions.Generics;
using GarmeDor.models;

namespace StudioRuntimes.FileAPI.Dashboard
{
    /// <summary>The selected team's projects and scenes as the dashboard lists them.</summary>
    public class DashboardData
    {
        public EventList<RmpProject> projects { get; } = new EventList<RmpProject>();
        public EventList<RmpScene> scenes { get; } = new EventList<RmpScene>();
    }
}
