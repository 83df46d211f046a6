/*
 * Keeps a local copy of the selected team's projects and scenes in dashboardData and changes it
 * only after the matching RmpApi call returns. LoadDashboardData refills both lists, while the
 * create, rename, copy and delete methods first await the backend, then update the lists or the
 * passed object in place and raise the matching event. A call that throws therefore leaves the
 * lists unchanged and raises no event. Each backend call reads the team id from ITeamAPI when it
 * runs, so a team must already be selected. The lookups and the permission check read only the
 * local lists.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using JalvorixSession.models;
using StudioRuntimes.FileAPI.Team;

namespace StudioRuntimes.FileAPI.Dashboard
{
    /// <summary>The selected team's projects and scenes: listed from the backend and changed through it.</summary>
    public class DashboardAPI : IDashboardAPI
    {
        public event EventHandler onDashboardDataLoaded;
        public event EventHandler<RmpProject> onProjectAdded;
        public event EventHandler<RmpProject> onProjectUpdated;
        public event EventHandler<RmpProject> onProjectDeleted;
        public event EventHandler<RmpScene> onSceneAdded;
        public event EventHandler<RmpScene> onSceneUpdated;
        public event EventHandler<RmpScene> onSceneDeleted;

        private readonly RmpApi _api;
        private readonly ITeamAPI _teamAPI;

        public DashboardData dashboardData { get; } = new DashboardData();
        public EventList<StudioRuntimeTask> progressors { get; } = new EventList<StudioRuntimeTask>();

        public DashboardAPI(RmpApi api, ITeamAPI teamAPI)
        {
            _api = api;
            _teamAPI = teamAPI;
        }

        public async Task LoadDashboardData()
        {
            // The id is read once, so both requests ask about the same team even if the selection
            // changes while awaiting.
            var teamId = _teamAPI.selectedTeamId;
            var projects = await _api.ListTeamProjects(teamId);
            var scenes = await _api.ListTeamScenes(teamId);
            // Clearing waits until both requests have returned, so a failing request keeps the old
            // data; projects marked deleted are dropped, scenes are added with no filter.
            dashboardData.projects.Clear();
            dashboardData.projects.AddRange(projects.Where(project => !project.is_deleted));
            dashboardData.scenes.Clear();
            dashboardData.scenes.AddRange(scenes);
            onDashboardDataLoaded?.Invoke(this, EventArgs.Empty);
        }

        public RmpScene GetSceneFromId(ProjectId projectId, SceneId sceneId)
        {
            // Both ids must match; returns null when no loaded scene does.
            return dashboardData.scenes.FirstOrDefault(scene => scene.project_id == projectId && scene.scene_id == sceneId);
        }

        public string GetProjectNameFromId(ProjectId projectId)
        {
            // Throws instead of returning null, so pass only ids of projects in the loaded list.
            var project = dashboardData.projects.FirstOrDefault(p => p.project_id == projectId)
                          ?? throw new ArgumentException($"No project {projectId} in the team", nameof(projectId));
            return project.name;
        }

        /// <summary>
        /// Owners may change any of the team's projects and scenes, creators only those they created; nobody changes
        /// a sample project or what it holds.
        /// </summary>
        public bool CanModifyOrDeleteAsset(StudioUser user, RmpAssetBase asset)
        {
            // A user with canCreate false is refused even for an asset they created, and so is
            // anything inside a project whose IsUserModifiable is false.
            if (user == null || asset == null || !user.canCreate || !IsInUserProject(asset))
            {
                return false;
            }
            // Owners pass for any asset; otherwise created_by must equal the user's id, e.g. a
            // non-owner who created a scene may change it, but not a teammate's scene.
            return user.role == RmpTeamRole.owner || asset.created_by == user.userId;
        }

        public async Task<RmpProject> CreateProject(string name)
        {
            var project = await _api.CreateProject(_teamAPI.selectedTeamId, name);
            dashboardData.projects.Add(project);
            onProjectAdded?.Invoke(this, project);
            return project;
        }

        public async Task<RmpProject> RenameProject(RmpProject project, string name)
        {
            var renamed = await _api.RenameProject(_teamAPI.selectedTeamId, project.project_id, name);
            // Only name and last_modified come from the reply; the passed object is updated in
            // place rather than replaced.
            project.name = renamed.name;
            project.last_modified = renamed.last_modified;
            onProjectUpdated?.Invoke(this, project);
            return project;
        }

        public async Task DeleteProject(RmpProject project)
        {
            await _api.DeleteProject(_teamAPI.selectedTeamId, project.project_id);
            // ToList takes a snapshot first, so removing scenes does not change the sequence being
            // enumerated; the project's scenes are removed before the project itself.
            foreach (var scene in dashboardData.scenes.Where(scene => scene.project_id == project.project_id).ToList())
            {
                dashboardData.scenes.Remove(scene);
            }
            dashboardData.projects.Remove(project);
            onProjectDeleted?.Invoke(this, project);
        }

        public async Task<RmpScene> CreateScene(ProjectId projectId, string name)
        {
            return AddScene(await _api.CreateScene(_teamAPI.selectedTeamId, projectId, name));
        }

        public async Task<RmpScene> RenameScene(RmpScene scene, string name)
        {
            var renamed = await _api.RenameScene(_teamAPI.selectedTeamId, scene.scene_id, name);
            scene.name = renamed.name;
            scene.last_modified = renamed.last_modified;
            onSceneUpdated?.Invoke(this, scene);
            return scene;
        }

        public async Task<RmpScene> CopyScene(RmpScene scene, ProjectId projectId, string name)
        {
            return AddScene(await _api.CopyScene(_teamAPI.selectedTeamId, scene.scene_id, projectId, name));
        }

        public async Task DeleteScene(RmpScene scene)
        {
            await _api.DeleteScene(_teamAPI.selectedTeamId, scene.scene_id);
            dashboardData.scenes.Remove(scene);
            onSceneDeleted?.Invoke(this, scene);
        }

        /// <summary>
        /// Shared by CreateScene and CopyScene: both add the scene the backend returned and raise
        /// onSceneAdded.
        /// </summary>
        private RmpScene AddScene(RmpScene scene)
        {
            dashboardData.scenes.Add(scene);
            onSceneAdded?.Invoke(this, scene);
            return scene;
        }

        private bool IsInUserProject(RmpAssetBase asset)
        {
            // A scene is judged by its project, a project by itself; any other asset type yields
            // null.
            var projectId = asset switch
            {
                RmpProject project => project.project_id,
                RmpScene scene => scene.project_id,
                _ => null
            };
            var owningProject = dashboardData.projects.FirstOrDefault(p => p.project_id == projectId);
            // An asset whose project is not in the loaded list counts as modifiable; only a listed
            // project reporting IsUserModifiable false blocks it.
            return owningProject == null || owningProject.IsUserModifiable();
        }
    }
}
