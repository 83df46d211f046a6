/*
 * The presenter drives the timeline view through this contract. It sets the active scene and the
 * clip data, pushes the current time, and updates the locomotion state and each layer's locomotion
 * segments.
 */
using System.Collections.Generic;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LocomotionFilter;
using Entities.Abstractions.Generics;
using Entities.Helper;
using EntityTypes;
using Studio2.Scripts.Managers;
using StudioRuntimes;

namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Views
{
    /// <summary>The LACS timeline as its presenter drives it: the active clip's layers, the time and the foot-lock segments.</summary>
    public interface ITimelineView
    {
        void UpdateActiveScene(IStudioScene scene, IStudioMixPanelTrackingManager mixPanelTrackingManager);
        void UpdateTime(TimeLong time);
        void UpdateVisuals();
        void RaiseUIUpdate();
        void RefreshLocomotionData();
        void UpdateLocomotionState(LocomotionFilterArgs args);
        void ClearFootGizmos();
        void ClearLayers();
        /// <summary>
        /// Hands over the clip's whole state in one call: its name, the active motion, the layers
        /// as an EventList, the play range, all motions and whether the clip is a blend.
        /// </summary>
        void SetData(string clipName, UIClipMotion activeMotion, EventList<UILayer> layers, TimeRangeLong playRange, List<UIClipMotion> motions, bool isBlend);
        void UpdateLocomotionSegments(UILayer layer, LocomotionSegmentsUpdatedEventArgs args);
    }
}
