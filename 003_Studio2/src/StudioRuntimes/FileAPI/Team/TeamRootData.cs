using Entities.Abstractions.Generics;
using GarmeDor.models;

namespace StudioRuntimes.FileAPI.Team
{
    /// <summary>The teams the signed-in user belongs to.</summary>
    public class TeamRootData
    {
        public EventList<RmpTeam> teams { get; } = new EventList<RmpTeam>();
    }
}
