/*
 * Carries the newly selected team, as an RmpTeam, to onTeamChanged handlers.
 */
using System;
using GarmeDor.models;

namespace StudioRuntimes.FileAPI.Team
{
    public class TeamChangedEventArgs : EventArgs
    {
        public RmpTeam Team { get; }

        public TeamChangedEventArgs(RmpTeam team)
        {
            Team = team;
        }
    }
}
