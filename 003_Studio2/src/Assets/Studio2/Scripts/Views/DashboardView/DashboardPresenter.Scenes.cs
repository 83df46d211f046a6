using Entities.Persistence.Notifications;
using GarmeDor.models;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.UI.MessageBox;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Assets.Studio2.Scripts.Views.DashboardView
{
    /// <summary>The dashboard's removal of a scene, asked from its tile and from the header.</summary>
    public partial class DashboardPresenter
    {
        private readonly Serilog.ILogger _logger = Logger.GetLogger<DashboardPresenter>();

        public static DashboardPresenter instance { get; } = new DashboardPresenter();

        /// <summary>
        /// Asks the user to confirm; confirmed, closes the scene if it is open, then deletes it on the backend. A failure
        /// is shown in the error popup.
        /// </summary>
        public void RequestRemoveScene(RmpScene scene)
        {
            FloatingPanel.Get<ConfirmationDialogPanel>(FloatingPanelIdentity.CONFIRMATION_DIALOG_PANEL).SetValuesAndOpen(
                "Delete scene?",
                $"Are you sure you want to delete the scene <b>{scene.name}</b>?",
                async () =>
                {
                    if (StudioRuntimeUnity.activeSceneId == scene.scene_id)
                    {
                        StudioRuntimeUnity.CloseScene(scene.scene_id);
                    }

                    await StudioRuntimeUnity.dashboardAPI.DeleteScene(scene);
                    _logger.Information("Scene {SceneId} deleted", scene.scene_id);
                    NotificationSystem.Log($"Scene <b>{scene.name}</b> deleted");
                },
                ErrorCode.DELETE_SCENE_FAILED);
        }
    }
}
