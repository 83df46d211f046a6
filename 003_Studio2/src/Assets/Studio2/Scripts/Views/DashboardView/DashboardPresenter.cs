using System;
using Entities.Components;
using Studio2.Scripts.UI.MessageBox;

namespace Assets.Studio2.Scripts.Views.DashboardView
{
    /// <summary>The dashboard's removal requests; here the removal of a saved actor preset, asked from the preset list and panels.</summary>
    public partial class DashboardPresenter
    {
        /// <summary>Deletes the preset on the backend and from the presets list; a failure is shown to the user.</summary>
        public async void RequestRemoveActorPreset(ActorProfilePreset preset)
        {
            try
            {
                await StudioRuntimeUnity.actorProfilePresetsManager.DeleteActorProfilePreset(preset);
            }
            catch (Exception err)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DELETE_ACTOR_PRESET_FAILED, err);
            }
        }
    }
}
