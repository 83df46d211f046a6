using System;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP
{
    /// <summary>The timeline's request to show a layer's foot-lock segments again from its locomotion curves.</summary>
    public class UpdateLocomotionSegmentsEventArgs : EventArgs
    {
        public UILayer Layer;
    }
}
