using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider.Model;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using JalvorixSession.models;
using StudioRuntimes.Login;

namespace StudioRuntimes.FileAPI.Team
{
    /// <summary>The signed-in user's teams, the selected one and its members.</summary>
    public class TeamAPI : ITeamAPI
    {
        private EventHandler<TeamChangedEventArgs> _onTeamChanged;

        /// <summary>
        /// Raised when another team is selected; a handler added after a team was selected is called with it on the next
        /// frame (once the scene of the panel that woke later is awake), if it is still added then.
        /// </summary>
        public event EventHandler<TeamChangedEventArgs> onTeamChanged
        {
            add
            {
                _onTeamChanged += value;
                if (selectedTeam != null)
                {
                    AsyncThread.RunOnMainThreadIfStillAdded(() => _onTeamChanged, value, () => value(this, new TeamChangedEventArgs(selectedTeam)));
                }
            }
            remove => _onTeamChanged -= value;
        }

        private readonly RmpApi _api;
        private readonly ILoginAPI _loginAPI;
        private List<StudioUser> _teamUsers = new List<StudioUser>();

        public TeamRootData rootData { get; } = new TeamRootData();
        public RmpTeam selectedTeam { get; private set; }
        public TeamId selectedTeamId => selectedTeam?.team_id;

        public TeamAPI(RmpApi api, ILoginAPI loginAPI)
        {
            _api = api;
            _loginAPI = loginAPI;
        }

        public async Task LoadTeams()
        {
            var teams = await _api.ListMyTeamsWithLicenses();
            rootData.teams.Clear();
            rootData.teams.AddRange(teams.Where(team => !team.deleted));
            if (selectedTeam != null)
            {
                selectedTeam = rootData.teams.FirstOrDefault(team => team.team_id == selectedTeam.team_id);
            }
        }

        /// <summary>Makes the team the selected one: its members are loaded and the user takes the role the team gives.</summary>
        public async Task SelectTeam(TeamId teamId)
        {
            var team = rootData.teams.FirstOrDefault(t => t.team_id == teamId)
                       ?? throw new ArgumentException($"The user is not a member of team {teamId}", nameof(teamId));
            _teamUsers = await _api.GetTeamUsers(teamId);
            if (_loginAPI.user != null)
            {
                _loginAPI.user.role = team.license?.role ?? RmpTeamRole.viewer;
            }
            selectedTeam = team;
            _onTeamChanged?.Invoke(this, new TeamChangedEventArgs(team));
        }

        public string GetTeamUsernameById(UserId userId)
        {
            var user = _teamUsers.FirstOrDefault(u => u.userId == userId)
                       ?? throw new UserNotFoundException($"User {userId} is not a member of team {selectedTeamId}");
            return user.HasName() ? user.displayName : user.email;
        }
    }
}
