// Part of the backend stand-in (the Jalvorix AppSync GraphQL APIs): the RMP API of the signed-in user — teams, licences,
// members, trials, projects, scenes, humanoid mappings and actor presets — kept from what it is sent. The user is the one the access
// token (from the sign-in stand-in) names. A user signing in for the first time gets a personal team on the free plan.
// Licences are never upgraded by the stand-in itself: only a test's own call (SetTeamLicense, AddTeamMember, GrantTrials)
// changes them.
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.CognitoIdentityProvider;
using Newtonsoft.Json.Linq;

namespace Stubs.Servers
{
    /// <summary>
    /// Each registered handler runs under the one lock and takes the user from the access token's
    /// sub claim, failing with Not Authorized when there is none; it then checks the team named by
    /// team_id. Any member may read, only an owner or creator may create, and renaming or deleting
    /// a project or scene also needs the owner role or having created that item. Projects, scenes,
    /// humanoid mappings and actor presets live in flat lists tagged with team_id. Deleting a
    /// project or scene only sets is_deleted, and deleting a project also marks every scene whose
    /// project_id matches it. Actor presets are counted against the team's actor_presets_limit,
    /// which is 1 on the free plan. startS2TrialSubscriptions succeeds at most once per team and
    /// only after GrantTrials, turning on access_face_capture in a fresh copy of the entitlements.
    /// </summary>
    public sealed class TeamOperations : IBackendOperations
    {
        private readonly object _lock = new object();

        /// <summary>Taken by every handler of the team and motion-library operations, which share the teams.</summary>
        public object Lock => _lock;
        private readonly Dictionary<string, JObject> _users = new Dictionary<string, JObject>();
        private readonly HashSet<string> _signedInUsers = new HashSet<string>();
        private readonly Dictionary<string, Team> _teams = new Dictionary<string, Team>();
        private readonly List<JObject> _projects = new List<JObject>();
        private readonly List<JObject> _scenes = new List<JObject>();
        private readonly List<JObject> _humanoidMaps = new List<JObject>();
        private readonly List<JObject> _actorPresets = new List<JObject>();

        public class Team
        {
            public string id;
            public string name;
            public string createdBy;
            public readonly Dictionary<string, string> roles = new Dictionary<string, string>();
            public JObject entitlements = FreeEntitlements();
            public readonly HashSet<string> usedTrials = new HashSet<string>();
            public bool grantsTrials;
            public float balance;
        }

        public static JObject FreeEntitlements()
        {
            return new JObject
            {
                ["plan"] = "free",
                ["access_export_advanced_file_formats"] = false,
                ["access_export_advanced_options"] = false,
                ["access_export_skeleton_preset_overrides"] = false,
                ["access_face_capture"] = false,
                ["actor_presets_limit"] = 1,
                ["offline_days"] = 0,
                ["skip_asset_sync"] = false
            };
        }

        public void Register(BackendServer server)
        {
            server.Query("listMyTeamsWithLicenses", Handler((args, userId) => new JArray(_teams.Values.Where(t => t.roles.ContainsKey(userId)).Select(t => TeamJson(t, userId)))));
            server.Query("getTeamLicense", Handler((args, userId) => LicenseJson(MemberTeam(args, userId), userId)));
            server.Query("getTeamDetails", Handler((args, userId) => new JObject { ["users"] = new JArray(MemberTeam(args, userId).roles.Select(r => UserJson(r.Key, r.Value))) }));
            server.Query("getUsedTrials", Handler((args, userId) => new JArray(_teams.Values.Where(t => t.roles.ContainsKey(userId)).SelectMany(t => t.usedTrials).Distinct())));
            server.Query("getUsedTeamTrials", Handler((args, userId) => new JArray(MemberTeam(args, userId).usedTrials)));
            server.Mutation("startS2TrialSubscriptions", Handler((args, userId) => StartTrial(MemberTeam(args, userId))));
            server.Query("listTeamProjects", Handler((args, userId) => new JArray(_projects.Where(p => p["team_id"].ToString() == MemberTeam(args, userId).id))));
            server.Query("listTeamScenes", Handler((args, userId) => new JArray(_scenes.Where(s => s["team_id"].ToString() == MemberTeam(args, userId).id && !(bool)s["is_deleted"]))));
            server.Query("getTeamAssetCount", Handler((args, userId) => AssetCount(MemberTeam(args, userId))));
            server.Mutation("createProject", Handler((args, userId) => CreateProject(CreatorTeam(args, userId), args, userId)));
            server.Mutation("renameProject", Handler((args, userId) => Rename(Modifiable(_projects, "project_id", args, userId, "300.003"), args)));
            server.Mutation("deleteProject", Handler((args, userId) => DeleteProject(Modifiable(_projects, "project_id", args, userId, "300.003"))));
            server.Mutation("createScene", Handler((args, userId) => CreateScene(CreatorTeam(args, userId), args["project_id"].ToString(), args["name"].ToString(), userId)));
            server.Mutation("renameScene", Handler((args, userId) => Rename(Modifiable(_scenes, "scene_id", args, userId, "300.004"), args)));
            server.Mutation("copyScene", Handler((args, userId) => CopyScene(CreatorTeam(args, userId), args, userId)));
            server.Query("listTeamHumanoidMaps", Handler((args, userId) => new JArray(_humanoidMaps.Where(m => m["team_id"].ToString() == MemberTeam(args, userId).id))));
            server.Mutation("createTeamHumanoidMap", Handler((args, userId) => AddHumanoidMap(CreatorTeam(args, userId), args)));
            server.Query("listTeamActorPresets", Handler((args, userId) => new JArray(TeamActorPresets(MemberTeam(args, userId)))));
            server.Mutation("createTeamActorPreset", Handler((args, userId) => AddActorPreset(CreatorTeam(args, userId), args)));
            server.Mutation("updateTeamActorPreset", Handler((args, userId) => SetActorPresetProfile(ActorPreset(CreatorTeam(args, userId), args), args)));
            server.Mutation("deleteTeamActorPreset", Handler((args, userId) => RemoveActorPreset(ActorPreset(CreatorTeam(args, userId), args))));
            server.Mutation("deleteScene", Handler((args, userId) => Delete(Modifiable(_scenes, "scene_id", args, userId, "300.004"))));
        }

        /// <summary>A field handler run for the user the request's access token names.</summary>
        public Func<FieldRequest, JToken> Handler(Func<JObject, string, JToken> handler)
        {
            return request =>
            {
                lock (_lock)
                {
                    return handler(request.Arguments, RegisterUser(LocalCognitoIdentityProvider.ReadClaims(request.Authorization)));
                }
            };
        }

        /// <summary>Sets a team's licence: the plan and the entitlements that come with it (a test's own call).</summary>
        public void SetTeamLicense(string teamId, JObject entitlements)
        {
            lock (_lock)
            {
                GetTeam(teamId).entitlements = entitlements;
            }
        }

        /// <summary>Adds a user to a team with a role (a test's own call).</summary>
        public void AddTeamMember(string teamId, string userId, string role, string email = null, string givenName = null, string familyName = null)
        {
            lock (_lock)
            {
                _users.TryAdd(userId, new JObject { ["user_id"] = userId, ["email"] = email, ["given_name"] = givenName, ["family_name"] = familyName });
                GetTeam(teamId).roles[userId] = role;
            }
        }

        /// <summary>Lets a team start trials (a test's own call); without it every trial is refused.</summary>
        public void GrantTrials(string teamId)
        {
            lock (_lock)
            {
                GetTeam(teamId).grantsTrials = true;
            }
        }

        public Team GetTeam(string teamId)
        {
            lock (_lock)
            {
                return _teams.TryGetValue(teamId ?? "", out var team) ? team : throw new BackendException("300.001", $"Team {teamId} not found");
            }
        }

        public Team MemberTeam(JObject args, string userId)
        {
            var team = GetTeam(args["team_id"]?.ToString());
            if (!team.roles.ContainsKey(userId))
            {
                throw new BackendException("Not Authorized", $"User {userId} is not a member of team {team.id}");
            }
            return team;
        }

        /// <summary>The user, known from the claims of the access token; a user signing in for the first time gets a personal team.</summary>
        public string RegisterUser(JObject claims)
        {
            var userId = claims?["sub"]?.ToString();
            if (string.IsNullOrEmpty(userId))
            {
                throw new BackendException("Not Authorized", "no valid access token");
            }
            lock (_lock)
            {
                _users[userId] = new JObject { ["user_id"] = userId, ["email"] = claims["email"], ["given_name"] = claims["given_name"], ["family_name"] = claims["family_name"] };
                if (_signedInUsers.Add(userId))
                {
                    var team = CreateTeam($"{claims["given_name"]}'s team".Trim());
                    team.createdBy = userId;
                    team.roles[userId] = "owner";
                }
            }
            return userId;
        }

        /// <summary>Creates a team without members (a test's own call; members join through AddTeamMember).</summary>
        public Team CreateTeam(string name)
        {
            lock (_lock)
            {
                var team = new Team { id = Guid.NewGuid().ToString(), name = name };
                _teams[team.id] = team;
                return team;
            }
        }

        private Team CreatorTeam(JObject args, string userId)
        {
            var team = MemberTeam(args, userId);
            if (!CanCreate(team.roles[userId]))
            {
                throw new BackendException("Not Authorized", $"Role {team.roles[userId]} cannot create in team {team.id}");
            }
            return team;
        }

        private static bool CanCreate(string role) => role == "owner" || role == "creator";

        private JObject Modifiable(List<JObject> items, string idField, JObject args, string userId, string notFoundCode)
        {
            var team = CreatorTeam(args, userId);
            var item = items.FirstOrDefault(i => i[idField].ToString() == args[idField]?.ToString() && i["team_id"].ToString() == team.id && !(bool)i["is_deleted"])
                       ?? throw new BackendException(notFoundCode, $"{idField} {args[idField]} not found");
            if (team.roles[userId] != "owner" && item["created_by"].ToString() != userId)
            {
                throw new BackendException("Not Authorized", $"Only the owner or the creator may change {args[idField]}");
            }
            return item;
        }

        private JObject TeamJson(Team team, string userId)
        {
            return new JObject
            {
                ["team_id"] = team.id,
                ["name"] = team.name,
                ["type"] = "team",
                ["deleted"] = false,
                ["created_by"] = team.createdBy,
                ["rmp_owners"] = new JArray(team.roles.Where(r => r.Value == "owner").Select(r => r.Key)),
                ["rmp_billing_admins"] = new JArray(team.roles.Where(r => r.Value == "billing_admin").Select(r => r.Key)),
                ["rmp_members"] = new JArray(team.roles.Where(r => r.Value == "member").Select(r => r.Key)),
                ["rmp_creators"] = new JArray(team.roles.Where(r => r.Value == "creator").Select(r => r.Key)),
                ["rmp_viewers"] = new JArray(team.roles.Where(r => r.Value == "viewer").Select(r => r.Key)),
                ["license"] = LicenseJson(team, userId)
            };
        }

        private static JObject LicenseJson(Team team, string userId)
        {
            return new JObject
            {
                ["team_id"] = team.id,
                ["role"] = team.roles[userId],
                ["plan"] = team.entitlements["plan"],
                ["entitlements"] = team.entitlements.DeepClone()
            };
        }

        private JObject UserJson(string userId, string role)
        {
            var user = (JObject)_users[userId].DeepClone();
            user["role"] = role;
            return user;
        }

        private static JObject StartTrial(Team team)
        {
            if (!team.grantsTrials || team.usedTrials.Contains("FaceCapture"))
            {
                return new JObject { ["result"] = false, ["error_message"] = "No trial is available for this team" };
            }
            team.usedTrials.Add("FaceCapture");
            team.entitlements = (JObject)team.entitlements.DeepClone();
            team.entitlements["access_face_capture"] = true;
            return new JObject { ["result"] = true, ["error_message"] = null };
        }

        private JObject AssetCount(Team team)
        {
            var count = _projects.Count(p => p["team_id"].ToString() == team.id && !(bool)p["is_deleted"])
                        + _scenes.Count(s => s["team_id"].ToString() == team.id && !(bool)s["is_deleted"]);
            return new JObject { ["team_id"] = team.id, ["asset_count"] = count };
        }

        private JObject CreateProject(Team team, JObject args, string userId)
        {
            var project = NewAsset(team, args["name"].ToString(), userId);
            project["project_id"] = Guid.NewGuid().ToString();
            project["is_sample"] = false;
            _projects.Add(project);
            return project;
        }

        private JObject CreateScene(Team team, string projectId, string name, string userId)
        {
            var project = _projects.FirstOrDefault(p => p["project_id"].ToString() == projectId && p["team_id"].ToString() == team.id && !(bool)p["is_deleted"])
                          ?? throw new BackendException("300.003", $"Project {projectId} not found");
            if ((bool)project["is_sample"])
            {
                throw new BackendException("Not Authorized", $"Sample projects cannot be changed");
            }
            var scene = NewAsset(team, name, userId);
            scene["scene_id"] = Guid.NewGuid().ToString();
            scene["project_id"] = projectId;
            _scenes.Add(scene);
            return scene;
        }

        private JObject CopyScene(Team team, JObject args, string userId)
        {
            var source = _scenes.FirstOrDefault(s => s["scene_id"].ToString() == args["scene_id"]?.ToString() && s["team_id"].ToString() == team.id && !(bool)s["is_deleted"])
                         ?? throw new BackendException("300.004", $"Scene {args["scene_id"]} not found");
            return CreateScene(team, args["project_id"]?.ToString() ?? source["project_id"].ToString(), args["name"].ToString(), userId);
        }

        private static JObject NewAsset(Team team, string name, string userId)
        {
            var now = DateTime.UtcNow;
            return new JObject
            {
                ["team_id"] = team.id,
                ["name"] = name,
                ["is_deleted"] = false,
                ["created_by"] = userId,
                ["created_at"] = now,
                ["last_modified"] = now
            };
        }

        /// <summary>Keeps a humanoid mapping under its name; saving under a name already used replaces that mapping.</summary>
        private JObject AddHumanoidMap(Team team, JObject args)
        {
            var name = args["name"].ToString();
            _humanoidMaps.RemoveAll(m => m["team_id"].ToString() == team.id && m["name"].ToString() == name);
            var map = new JObject { ["team_id"] = team.id, ["name"] = name, ["bone_map"] = args["bone_map"].ToString() };
            _humanoidMaps.Add(map);
            return map;
        }

        private IEnumerable<JObject> TeamActorPresets(Team team) => _actorPresets.Where(p => p["team_id"].ToString() == team.id);

        /// <summary>Keeps a new actor preset, as many as the team's plan allows.</summary>
        private JObject AddActorPreset(Team team, JObject args)
        {
            var limit = (int)team.entitlements["actor_presets_limit"];
            if (TeamActorPresets(team).Count() >= limit)
            {
                throw new BackendException("Limit exceeded", $"The team's plan allows {limit} actor presets");
            }
            var preset = new JObject { ["team_id"] = team.id, ["preset_id"] = Guid.NewGuid().ToString(), ["profile"] = args["profile"].ToString() };
            _actorPresets.Add(preset);
            return preset;
        }

        private JObject ActorPreset(Team team, JObject args)
        {
            return TeamActorPresets(team).FirstOrDefault(p => p["preset_id"].ToString() == args["preset_id"]?.ToString())
                   ?? throw new BackendException("300.007", $"Actor preset {args["preset_id"]} not found");
        }

        private static JObject SetActorPresetProfile(JObject preset, JObject args)
        {
            preset["profile"] = args["profile"].ToString();
            return preset;
        }

        private JObject RemoveActorPreset(JObject preset)
        {
            _actorPresets.Remove(preset);
            return preset;
        }

        private static JObject Rename(JObject item, JObject args)
        {
            item["name"] = args["name"].ToString();
            item["last_modified"] = DateTime.UtcNow;
            return item;
        }

        private static JObject Delete(JObject item)
        {
            item["is_deleted"] = true;
            item["last_modified"] = DateTime.UtcNow;
            return item;
        }

        private JObject DeleteProject(JObject project)
        {
            foreach (var scene in _scenes.Where(s => s["project_id"].ToString() == project["project_id"].ToString()))
            {
                Delete(scene);
            }
            return Delete(project);
        }
    }
}
