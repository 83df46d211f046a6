using Jalvorix.Smartsuit.Studio;

namespace Studio2.Scripts.Views.RecordingPanelView
{
    /// <summary>
    /// Shown instead of starting a recording while actors need calibration; the record button starts the recording
    /// anyway while it is open, and closes it.
    /// </summary>
    public class CalibrationRecommendationPanel : FloatingPanel
    {
        /// <summary>
        /// Expression-bodied and constant, so every instance of this panel reports the same
        /// identity.
        /// </summary>
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.RECORDING_VIEW_CALIBRATION_RECOMMENDATION;
    }
}
