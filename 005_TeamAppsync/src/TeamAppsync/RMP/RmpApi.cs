/*
 * Wraps the signed-in user's team operations. Teams, licences, members and trials go through
 * RmpSchema, while projects, scenes, humanoid bone maps and actor presets go through
 * FileApiSchema, all on the one endpoint this client was built with. Each call names its response
 * field and passes its arguments as an anonymous object. Bone maps and actor profiles travel as
 * JSON strings, so those methods serialize with Json.NET on the way out and deserialize the
 * private wire records back into domain objects on the way in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Entities.Character.Humanoid;
using Entities.Components;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using GarmeDor.schemas;
using JalvorixSession.models;
using Newtonsoft.Json;
using Serilog;

namespace GarmeDor
{
    /// <summary>
    /// The signed-in user's API: teams and their licences, team members, trials, and the team's projects and scenes.
    /// </summary>
    public class RmpApi : AppSyncFieldClient
    {
        /// <summary>
        /// Tags the logger with this type as context; the policy is handed to the base client as
        /// given.
        /// </summary>
        public RmpApi(ILogger logger, string endPoint, ResiliencePolicy policy = null)
            : base(logger.ForContext<RmpApi>(), endPoint, policy)
        {
        }

        public Task<List<RmpTeam>> ListMyTeamsWithLicenses()
        {
            // Takes no arguments, so null variables are sent.
            return QueryField<List<RmpTeam>>(RmpSchema.Queries.ListMyTeamsWithLicenses, "listMyTeamsWithLicenses", null);
        }

        public Task<RmpTeamLicense> GetTeamLicense(TeamId teamId)
        {
            return QueryField<RmpTeamLicense>(RmpSchema.Queries.GetTeamLicense, "getTeamLicense", new { team_id = teamId });
        }

        public async Task<List<StudioUser>> GetTeamUsers(TeamId teamId)
        {
            // Only the users of the team details are returned; TeamDetails declares no other field
            // to bind.
            var details = await QueryField<TeamDetails>(RmpSchema.Queries.GetTeamDetails, "getTeamDetails", new { team_id = teamId });
            return details.users;
        }

        public Task<List<string>> GetUsedTrials()
        {
            // Trials used by the signed-in user, as opposed to GetUsedTeamTrials, which asks about
            // one team.
            return QueryField<List<string>>(RmpSchema.Queries.GetUsedTrials, "getUsedTrials", null);
        }

        public Task<List<string>> GetUsedTeamTrials(TeamId teamId)
        {
            return QueryField<List<string>>(RmpSchema.Queries.GetUsedTeamTrials, "getUsedTeamTrials", new { team_id = teamId });
        }

        public Task<RmpTrialSubscriptionResult> StartS2TrialSubscriptions(TeamId teamId)
        {
            return MutateField<RmpTrialSubscriptionResult>(RmpSchema.Mutations.StartS2TrialSubscriptions, "startS2TrialSubscriptions", new { team_id = teamId });
        }

        public Task<List<RmpProject>> ListTeamProjects(TeamId teamId)
        {
            return QueryField<List<RmpProject>>(FileApiSchema.Queries.ListTeamProjects, "listTeamProjects", new { team_id = teamId });
        }

        public Task<List<RmpScene>> ListTeamScenes(TeamId teamId)
        {
            return QueryField<List<RmpScene>>(FileApiSchema.Queries.ListTeamScenes, "listTeamScenes", new { team_id = teamId });
        }

        public Task<RmpTeamAssetCount> GetTeamAssetCount(TeamId teamId)
        {
            return QueryField<RmpTeamAssetCount>(FileApiSchema.Queries.GetTeamAssetCount, "getTeamAssetCount", new { team_id = teamId });
        }

        public Task<RmpProject> CreateProject(TeamId teamId, string name)
        {
            // An anonymous type names a property after its variable, so the name argument is sent
            // as name.
            return MutateField<RmpProject>(FileApiSchema.Mutations.CreateProject, "createProject", new { team_id = teamId, name });
        }

        public Task<RmpProject> RenameProject(TeamId teamId, ProjectId projectId, string name)
        {
            return MutateField<RmpProject>(FileApiSchema.Mutations.RenameProject, "renameProject", new { team_id = teamId, project_id = projectId, name });
        }

        public Task<RmpProject> DeleteProject(TeamId teamId, ProjectId projectId)
        {
            return MutateField<RmpProject>(FileApiSchema.Mutations.DeleteProject, "deleteProject", new { team_id = teamId, project_id = projectId });
        }

        public Task<RmpScene> CreateScene(TeamId teamId, ProjectId projectId, string name)
        {
            // Scenes are created inside a project, so the project id goes along with the team id.
            return MutateField<RmpScene>(FileApiSchema.Mutations.CreateScene, "createScene", new { team_id = teamId, project_id = projectId, name });
        }

        public Task<RmpScene> RenameScene(TeamId teamId, SceneId sceneId, string name)
        {
            return MutateField<RmpScene>(FileApiSchema.Mutations.RenameScene, "renameScene", new { team_id = teamId, scene_id = sceneId, name });
        }

        public Task<RmpScene> CopyScene(TeamId teamId, SceneId sceneId, ProjectId projectId, string name)
        {
            return MutateField<RmpScene>(FileApiSchema.Mutations.CopyScene, "copyScene", new { team_id = teamId, scene_id = sceneId, project_id = projectId, name });
        }

        public Task<RmpScene> DeleteScene(TeamId teamId, SceneId sceneId)
        {
            return MutateField<RmpScene>(FileApiSchema.Mutations.DeleteScene, "deleteScene", new { team_id = teamId, scene_id = sceneId });
        }

        public async Task<List<HumanoidCharacterBoneMap>> ListTeamHumanoidMaps(TeamId teamId)
        {
            var maps = await QueryField<List<HumanoidMapPreset>>(FileApiSchema.Queries.ListTeamHumanoidMaps, "listTeamHumanoidMaps", new { team_id = teamId });
            // Each record's bone_map is a JSON string of a whole HumanoidCharacterBoneMap; only
            // its boneNames are kept and the name comes from the record, so a name inside the JSON
            // is not used.
            return maps.Select(map => new HumanoidCharacterBoneMap(map.name, JsonConvert.DeserializeObject<HumanoidCharacterBoneMap>(map.bone_map).boneNames)).ToList();
        }

        public Task CreateTeamHumanoidMap(TeamId teamId, string name, HumanoidCharacterBoneMap map)
        {
            // Serializes the whole map, the shape ListTeamHumanoidMaps reads back; the created
            // record is dropped and callers only await completion.
            return MutateField<HumanoidMapPreset>(FileApiSchema.Mutations.CreateTeamHumanoidMap, "createTeamHumanoidMap",
                new { team_id = teamId, name, bone_map = JsonConvert.SerializeObject(map) });
        }

        public async Task<List<ActorProfilePreset>> ListTeamActorPresets(TeamId teamId)
        {
            var presets = await QueryField<List<ActorPresetRecord>>(FileApiSchema.Queries.ListTeamActorPresets, "listTeamActorPresets", new { team_id = teamId });
            // Each record's profile JSON becomes an ActorProfileData paired with the record's
            // preset id.
            return presets.Select(p => p.ToPreset()).ToList();
        }

        /// <summary>Saves a new actor preset for the team; returns the id the backend gave it.</summary>
        public async Task<string> CreateTeamActorPreset(TeamId teamId, ActorProfileData profile)
        {
            // The profile is sent as a JSON string; only the preset_id of the returned record is
            // kept.
            var created = await MutateField<ActorPresetRecord>(FileApiSchema.Mutations.CreateTeamActorPreset, "createTeamActorPreset",
                new { team_id = teamId, profile = JsonConvert.SerializeObject(profile) });
            return created.preset_id;
        }

        public Task UpdateTeamActorPreset(TeamId teamId, ActorProfilePreset preset)
        {
            // Sends the preset's id with its whole PresetData serialized, the same profile shape
            // CreateTeamActorPreset sends.
            return MutateField<ActorPresetRecord>(FileApiSchema.Mutations.UpdateTeamActorPreset, "updateTeamActorPreset",
                new { team_id = teamId, preset_id = preset.Id, profile = JsonConvert.SerializeObject(preset.PresetData) });
        }

        public Task DeleteTeamActorPreset(TeamId teamId, ActorProfilePreset preset)
        {
            // Only the preset id identifies what to delete; the returned record is ignored.
            return MutateField<ActorPresetRecord>(FileApiSchema.Mutations.DeleteTeamActorPreset, "deleteTeamActorPreset",
                new { team_id = teamId, preset_id = preset.Id });
        }

        /// <summary>
        /// Wire shape of an actor preset: the profile arrives and leaves as a JSON string, and
        /// ToPreset turns it into the domain preset.
        /// </summary>
        private class ActorPresetRecord
        {
            public string preset_id { get; set; }
            public string profile { get; set; }

            public ActorProfilePreset ToPreset() => new ActorProfilePreset(preset_id, JsonConvert.DeserializeObject<ActorProfileData>(profile));
        }

        /// <summary>
        /// Wire shape of a humanoid map; bone_map holds the serialized HumanoidCharacterBoneMap.
        /// </summary>
        private class HumanoidMapPreset
        {
            public string name { get; set; }
            public string bone_map { get; set; }
        }

        private class TeamDetails
        {
            public List<StudioUser> users { get; set; }
        }
    }
}
