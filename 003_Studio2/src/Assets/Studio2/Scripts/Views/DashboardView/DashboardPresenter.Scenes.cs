using System;
using Entities.Persistence.Notifications;
using GarmeDor.models;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Assets.Studio2.Scripts.Views.DashboardView
{
    /// <summary>The dashboard's removal of a scene, asked from its tile and from the header.</summary>
    public partial class DashboardPresenter
    {
        private readonly Serilog.ILogger _logger = Logger.GetLogger<DashboardPresenter>();

        public static DashboardPresenter instance { get; } = new DashboardPresenter();

        /// <summary>Closes the scene if it is open, then deletes it on the backend; a failure is told to the user.</summary>
        public async void RequestRemoveScene(RmpScene scene)
        {
            try
            {
                if (StudioRuntimeUnity.activeSceneId == scene.scene_id)
                {
                    StudioRuntimeUnity.CloseScene(scene.scene_id);
                }

                await StudioRuntimeUnity.dashboardAPI.DeleteScene(scene);
                NotificationSystem.Log($"Scene <b>{scene.name}</b> deleted");
            }
            catch (Exception err)
            {
                _logger.Error(err, "Could not delete scene {SceneId}", scene.scene_id);
                NotificationSystem.Log($"Could not delete scene <b>{scene.name}</b>: {err.Message}", NotificationType.Error);
            }
        }
    }
}
