/*
 * Pairs a list of boolean curve segments with the foot they belong to.
 */
using System.Collections.Generic;
using Entities.Helper;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP
{
    public class LocomotionSegments
    {
        public List<BoolCurveSegment> Segments;
        public Foot Foot;
    }
}
