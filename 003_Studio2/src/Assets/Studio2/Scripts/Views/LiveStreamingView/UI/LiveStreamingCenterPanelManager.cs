using Studio2.Scripts.Models;

namespace Assets.Studio2.Scripts.Views.LiveStreamingView.UI
{
    /// <summary>
    /// The live-streaming view's list of targets: one card per live-forward item kept in the prefs.
    /// </summary>
    public class LiveStreamingCenterPanelManager : EntryGenericInstancer<LiveStreamingCenterPanelEntry>
    {
        protected override void Awake()
        {
            base.Awake();
            SetDataSource(StudioUIManager.config.liveForwardItems);
        }
    }
}
