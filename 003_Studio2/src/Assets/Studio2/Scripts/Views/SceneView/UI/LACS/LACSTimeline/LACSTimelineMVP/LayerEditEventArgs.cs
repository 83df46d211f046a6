using System;
using Entities.Helper;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP
{
    /// <summary>The timeline's request to move or trim a layer to a new range.</summary>
    public class LayerEditEventArgs : EventArgs
    {
        public UILayer Layer;
        public TimeRangeLong Range;
    }
}
