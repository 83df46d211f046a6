/*
 * Lists what the LACS timeline view can ask of its presenter: changing the selected clip and the
 * visible range, pausing and stepping through time, moving and trimming layers, and adding, moving
 * or removing locomotion segments. The presenter also answers two queries: whether locomotion is
 * active on a layer, and which foot-gizmo drawer belongs to a UI layer.
 */
using System;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LocomotionFilter;
using Entities.Animation.Layers;
using EntityTypes;

namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters
{
    /// <summary>The requests the LACS timeline view hands to its presenter.</summary>
    public interface ITimelinePresenter
    {
        /// <summary>
        /// The clip is identified by its Guid rather than by a UI object.
        /// </summary>
        void SelectedClipChangeRequest(Guid clipGuid);
        void VisibleRangeChangeRequest(VisibleRangeChangeRequestEventArgs eventArgs);
        void ResetLocomotionRequest(UILayer layer);
        void PauseRequest();
        void TimeSelectRequest(TimeLong e);
        void GoToNextFrameRequest();
        void GoToPreviousFrameRequest();
        void LayerMoveRequest(LayerEditEventArgs e);
        void LayerTrimRequest(LayerEditEventArgs e);
        void UpdateLocomotionSegmentsRequest(UpdateLocomotionSegmentsEventArgs e);
        /// <summary>
        /// Unlike the other layer requests, this one takes the underlying BaseLayer rather than a
        /// UILayer.
        /// </summary>
        bool IsLocomotionActive(BaseLayer layer);
        void RequestAddSegment(LayerSegmentAddRequestEventArgs eventArgs);
        void RequestSegmentMove(LayerSegmentEditRequestEventArgs eventArgs);
        void RequestSegmentRemove(LayerSegmentEditRequestEventArgs eventArgs);
        void CalculateUpdatedLayerRanges();
        LayerLocomotionFootGizmosDrawer GetLocomotionGizmoDrawer(UILayer uiLayer);
    }
}
