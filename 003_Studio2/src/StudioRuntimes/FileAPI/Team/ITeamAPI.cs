/*
 * Read side of team selection: the selected id, member names and a change event.
 */
using System;
using GarmeDor.models.ValueObjects;

namespace StudioRuntimes.FileAPI.Team
{
    public interface ITeamAPI
    {
        event EventHandler<TeamChangedEventArgs> onTeamChanged;
        TeamRootData rootData { get; }
        TeamId selectedTeamId { get; }
        string GetTeamUsernameById(UserId userId);
    }
}
