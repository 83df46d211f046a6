/*
 * Request data for adding a segment at a given time on one foot; the subclass also carries the UI
 * layer.
 */
using System;
using EntityTypes;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP
{
    public class LayerSegmentAddRequestEventArgs : SegmentAddRequestEventArgs
    {
        public UILayer Layer;
    }

    public class SegmentAddRequestEventArgs : EventArgs
    {
        public Foot Foot;
        public TimeLong RequestedTime;
    }
}
