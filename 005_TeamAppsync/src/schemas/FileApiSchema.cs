/*
 * Holds the GraphQL request texts for the team file API as static strings. Project and scene
 * operations splice in one shared field selection, so every project result asks for the same
 * fields, and so does every scene result. Humanoid-map and actor-preset operations list their
 * fields inline instead. Every operation takes a non-null $team_id and selects a single root field
 * named after the operation.
 */
namespace GarmeDor.schemas
{
    /// <summary>The team file API's operations on projects and scenes.</summary>
    internal class FileApiSchema
    {
        /// <summary>
        /// The selection used by every project query and mutation below; adding a field here adds
        /// it to all of them at once.
        /// </summary>
        private const string PROJECT_FIELDS =
            @"{
                        project_id
                        team_id
                        name
                        is_sample
                        is_deleted
                        created_by
                        created_at
                        last_modified
                    }";

        /// <summary>
        /// The scene counterpart of PROJECT_FIELDS, spliced in the same way; it includes the
        /// project_id of the scene's project.
        /// </summary>
        private const string SCENE_FIELDS =
            @"{
                        scene_id
                        project_id
                        team_id
                        name
                        is_deleted
                        created_by
                        created_at
                        last_modified
                    }";

        public static class Queries
        {
            /// <summary>
            /// In a $@ string, {{ and }} stand for single braces and {PROJECT_FIELDS} is spliced
            /// in, so the text ends with the block's own closing brace followed by one literal
            /// brace that closes the query.
            /// </summary>
            public static readonly string ListTeamProjects =
                $@"query($team_id: ID!) {{
                    listTeamProjects(team_id: $team_id) {PROJECT_FIELDS}}}";

            public static readonly string ListTeamScenes =
                $@"query($team_id: ID!) {{
                    listTeamScenes(team_id: $team_id) {SCENE_FIELDS}}}";

            /// <summary>
            /// A plain @ string, not interpolated, so its braces are written single.
            /// </summary>
            public static readonly string ListTeamHumanoidMaps =
                @"query($team_id: ID!) {
                    listTeamHumanoidMaps(team_id: $team_id) {
                        name
                        bone_map
                    }}";

            /// <summary>
            /// Selects the same two fields as the create, update and delete preset mutations, so
            /// every preset operation returns the same shape.
            /// </summary>
            public static readonly string ListTeamActorPresets =
                @"query($team_id: ID!) {
                    listTeamActorPresets(team_id: $team_id) {
                        preset_id
                        profile
                    }}";

            /// <summary>
            /// Selects team_id and asset_count, the two properties of RmpTeamAssetCount, so the
            /// result can map onto it by name.
            /// </summary>
            public static readonly string GetTeamAssetCount =
                @"query($team_id: ID!) {
                    getTeamAssetCount(team_id: $team_id) {
                        team_id
                        asset_count
                    }}";
        }

        public static class Mutations
        {
            public static readonly string CreateProject =
                $@"mutation($team_id: ID!, $name: String!) {{
                    createProject(team_id: $team_id, name: $name) {PROJECT_FIELDS}}}";

            public static readonly string RenameProject =
                $@"mutation($team_id: ID!, $project_id: ID!, $name: String!) {{
                    renameProject(team_id: $team_id, project_id: $project_id, name: $name) {PROJECT_FIELDS}}}";

            public static readonly string DeleteProject =
                $@"mutation($team_id: ID!, $project_id: ID!) {{
                    deleteProject(team_id: $team_id, project_id: $project_id) {PROJECT_FIELDS}}}";

            public static readonly string CreateScene =
                $@"mutation($team_id: ID!, $project_id: ID!, $name: String!) {{
                    createScene(team_id: $team_id, project_id: $project_id, name: $name) {SCENE_FIELDS}}}";

            public static readonly string RenameScene =
                $@"mutation($team_id: ID!, $scene_id: ID!, $name: String!) {{
                    renameScene(team_id: $team_id, scene_id: $scene_id, name: $name) {SCENE_FIELDS}}}";

            public static readonly string CopyScene =
                $@"mutation($team_id: ID!, $scene_id: ID!, $project_id: ID!, $name: String!) {{
                    copyScene(team_id: $team_id, scene_id: $scene_id, project_id: $project_id, name: $name) {SCENE_FIELDS}}}";

            /// <summary>
            /// AWSJSON is AppSync's JSON scalar, so $bone_map is sent as JSON-encoded text, not as
            /// a GraphQL object.
            /// </summary>
            public static readonly string CreateTeamHumanoidMap =
                @"mutation($team_id: ID!, $name: String!, $bone_map: AWSJSON!) {
                    createTeamHumanoidMap(team_id: $team_id, name: $name, bone_map: $bone_map) {
                        name
                        bone_map
                    }}";

            /// <summary>
            /// Only the profile is sent; the preset_id comes back in the result and is the id the
            /// update and delete mutations take.
            /// </summary>
            public static readonly string CreateTeamActorPreset =
                @"mutation($team_id: ID!, $profile: AWSJSON!) {
                    createTeamActorPreset(team_id: $team_id, profile: $profile) {
                        preset_id
                        profile
                    }}";

            public static readonly string UpdateTeamActorPreset =
                @"mutation($team_id: ID!, $preset_id: ID!, $profile: AWSJSON!) {
                    updateTeamActorPreset(team_id: $team_id, preset_id: $preset_id, profile: $profile) {
                        preset_id
                        profile
                    }}";

            public static readonly string DeleteTeamActorPreset =
                @"mutation($team_id: ID!, $preset_id: ID!) {
                    deleteTeamActorPreset(team_id: $team_id, preset_id: $preset_id) {
                        preset_id
                        profile
                    }}";

            public static readonly string DeleteScene =
                $@"mutation($team_id: ID!, $scene_id: ID!) {{
                    deleteScene(team_id: $team_id, scene_id: $scene_id) {SCENE_FIELDS}}}";
        }
    }
}
