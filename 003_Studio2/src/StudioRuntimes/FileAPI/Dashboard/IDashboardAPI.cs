/*
 * Declares the dashboard's store of team projects and scenes: seven events for a full load and
 * each add, update or delete, dashboardData with the lists, and methods to look up, check
 * permissions and change assets. In DashboardAPI, the lists are already updated when each event is
 * raised, so handlers can read the new state from dashboardData.
 */
using System;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using JalvorixSession.models;

namespace StudioRuntimes.FileAPI.Dashboard
{
    public interface IDashboardAPI
    {
        event EventHandler onDashboardDataLoaded;
        event EventHandler<RmpProject> onProjectAdded;
        event EventHandler<RmpProject> onProjectUpdated;
        event EventHandler<RmpProject> onProjectDeleted;
        event EventHandler<RmpScene> onSceneAdded;
        event EventHandler<RmpScene> onSceneUpdated;
        event EventHandler<RmpScene> onSceneDeleted;

        DashboardData dashboardData { get; }
        EventList<StudioRuntimeTask> progressors { get; }

        RmpScene GetSceneFromId(ProjectId projectId, SceneId sceneId);
        string GetProjectNameFromId(ProjectId projectId);
        bool CanModifyOrDeleteAsset(StudioUser user, RmpAssetBase asset);

        Task<RmpProject> CreateProject(string name);
        Task<RmpProject> RenameProject(RmpProject project, string name);
        Task DeleteProject(RmpProject project);
        Task<RmpScene> CreateScene(ProjectId projectId, string name);
        Task<RmpScene> RenameScene(RmpScene scene, string name);
        Task<RmpScene> CopyScene(RmpScene scene, ProjectId projectId, string name);
        Task DeleteScene(RmpScene scene);
    }
}
