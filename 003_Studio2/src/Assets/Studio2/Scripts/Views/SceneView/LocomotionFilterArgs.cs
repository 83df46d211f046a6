using System;
using Entities.Animation.Constraints;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    /// <summary>The locomotion (foot-lock) filter of the active clip: which one it has and whether it is on.</summary>
    public class LocomotionFilterArgs : EventArgs
    {
        /// <summary>The clip's locomotion, legacy locomotion or foot-kinematic constraint; null when it has none.</summary>
        public BaseConstraint Constraint { get; }

        public bool State => Constraint != null && Constraint.enabled;

        public LocomotionFilterArgs()
        {
        }

        public LocomotionFilterArgs(BaseConstraint constraint)
        {
            Constraint = constraint;
        }
    }
}
