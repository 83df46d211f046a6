using Entities.Animation.AnimatablePaths;
using Entities.Components.Locomotion;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LocomotionFilter
{
    /// <summary>The foot gizmos of a legacy locomotion or foot kinematic filter: the feet are the bones of the layer's "Left Foot"/"Right Foot" curves.</summary>
    public class LayerLocomotionLegacyFootGizmosDrawer : LayerLocomotionFootGizmosDrawer
    {
        private readonly AnimatablePath _leftFootPath;
        private readonly AnimatablePath _rightFootPath;

        public LayerLocomotionLegacyFootGizmosDrawer(BipedGaitContainerComponent gait, AnimatablePath leftFootPath, AnimatablePath rightFootPath)
            : base(gait)
        {
            _leftFootPath = leftFootPath;
            _rightFootPath = rightFootPath;
        }

        protected override string GetFootBoneName(bool isLeftFoot) =>
            (isLeftFoot ? _leftFootPath : _rightFootPath)?.boneName ?? base.GetFootBoneName(isLeftFoot);
    }
}
