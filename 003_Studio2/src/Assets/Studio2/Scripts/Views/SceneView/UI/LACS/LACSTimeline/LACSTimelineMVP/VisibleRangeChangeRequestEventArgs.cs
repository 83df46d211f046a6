using System;
using Entities.Helper;
using EntityTypes;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP
{
    /// <summary>The timeline's request to play another range of the clip, with the time to go to in it.</summary>
    public class VisibleRangeChangeRequestEventArgs : EventArgs
    {
        public TimeRangeLong VisibleRange;
        public TimeLong UpdatedCurrentTime;
    }
}
