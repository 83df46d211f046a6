/*
 * Event data holding an updated segment list and its foot; the list reference is stored as passed,
 * so later changes to that list show through.
 */
using System;
using System.Collections.Generic;
using Entities.Helper;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP
{
    public class LocomotionSegmentsUpdatedEventArgs : EventArgs
    {
        public List<BoolCurveSegment> Segments { get; }
        public Foot Foot { get; }

        public LocomotionSegmentsUpdatedEventArgs(List<BoolCurveSegment> updatedSegmentsList, Foot foot)
        {
            Segments = updatedSegmentsList;
            Foot = foot;
        }
    }
}
