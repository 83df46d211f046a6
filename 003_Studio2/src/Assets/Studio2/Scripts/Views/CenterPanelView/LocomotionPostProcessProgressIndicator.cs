using System;
using StudioRuntimes;

namespace Assets.Studio2.Scripts.Views.CenterPanelView
{
    /// <summary>
    /// Shows in the scene's centre overlay while edited locomotion (foot locks, filters) waits to be processed again:
    /// the scene's post-process controller defers that work while the clip plays.
    /// </summary>
    public class LocomotionPostProcessProgressIndicator : SerializedPropertyBase
    {
        private IPostProcessController _postProcessController;

        public bool IsProcessing => _postProcessController != null && _postProcessController.HasPendingChanges;

        public void SetOnSceneLoaded(IStudioScene scene)
        {
            SetOnSceneUnloaded();
            _postProcessController = scene.postProcessController;
            _postProcessController.onPendingChanged += PostProcessController_onPendingChanged;
            RaiseOnValueChanged();
        }

        public void SetOnSceneUnloaded()
        {
            if (_postProcessController != null)
            {
                _postProcessController.onPendingChanged -= PostProcessController_onPendingChanged;
                _postProcessController = null;
                RaiseOnValueChanged();
            }
        }

        private void OnDestroy()
        {
            SetOnSceneUnloaded();
        }

        private void PostProcessController_onPendingChanged(object sender, EventArgs e)
        {
            AsyncThread.RunOnMainThread(RaiseOnValueChanged);
        }
    }
}
