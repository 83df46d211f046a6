using System;
using UnityEngine;

namespace Studio2.Scripts.Models.DataClasses
{
    /// <summary>A request to move the scene camera to <see cref="Position"/> in a fixed view, looking at the scene's centre of interest.</summary>
    public class CameraLookAtArgs : EventArgs
    {
        public Vector3 Position { get; }
        public FixedCameraViews View { get; }
        public bool Animate { get; }

        public CameraLookAtArgs(Vector3 position, FixedCameraViews view, bool animate)
        {
            Position = position;
            View = view;
            Animate = animate;
        }
    }
}
