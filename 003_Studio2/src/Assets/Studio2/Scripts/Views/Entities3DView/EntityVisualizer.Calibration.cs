using System.Linq;
using Assets.Studio2.Scripts.Views.SceneView.UI.Calibration;

namespace Assets.Studio2.Scripts.Views.Entities3DView
{
    public partial class EntityVisualizer
    {
        /// <summary>While actors calibrate, the other actors and characters are hidden.</summary>
        public void SetCalibrationVisibility(bool isCalibrating, CalibrationRequestArgs calibrationRequestArgs = null) =>
            ShowOnlyTheseAnimatedEntities(isCalibrating, calibrationRequestArgs?.ActorsToCalibrate.Select(x => x.entity));
    }
}
