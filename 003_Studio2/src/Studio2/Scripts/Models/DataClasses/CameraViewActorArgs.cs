using System;
using Entities;

namespace Studio2.Scripts.Models.DataClasses
{
    /// <summary>A request to frame an actor with the scene camera from a fixed view.</summary>
    public class CameraViewActorArgs : EventArgs
    {
        public Entity Actor { get; }
        public FixedCameraViews View { get; }
        public bool Animate { get; }

        public CameraViewActorArgs(Entity actor, FixedCameraViews view, bool animate)
        {
            Actor = actor;
            View = view;
            Animate = animate;
        }
    }
}
