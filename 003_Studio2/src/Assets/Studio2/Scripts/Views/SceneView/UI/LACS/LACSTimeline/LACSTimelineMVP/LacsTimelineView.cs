/*
 * Holds the timeline's state as bound properties, and each method that changes a property calls
 * RaiseOnValueChanged so the bound controls refresh. User edits go straight to the presenter
 * created in Awake. Data comes in through SetData and the Update methods. Foot-lock segments are
 * cached per layer and foot until ClearLayers.
 */
using System.Collections.Generic;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LocomotionFilter;
using Entities.Abstractions.Generics;
using Entities.Helper;
using EntityTypes;
using Studio2.Scripts.Managers;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using StudioRuntimes;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP
{
    /// <summary>
    /// The LACS timeline panel: it creates its <see cref="LacsTimelinePresenter"/>, shows what the presenter sets
    /// (bound members) and hands the user's edits of layers and foot-lock segments to it.
    /// </summary>
    public class LacsTimelineView : SerializedPropertyBase, ITimelineView
    {
        /// <summary>
        /// The stored list is the one from the update args, not a copy, so later changes to that
        /// list show up here.
        /// </summary>
        private readonly Dictionary<(UILayer layer, Foot foot), List<BoolCurveSegment>> _segments = new Dictionary<(UILayer, Foot), List<BoolCurveSegment>>();

        [SerializeField]
        private LocomotionFootGizmosDrawerController footGizmosDrawerController;

        /// <summary>
        /// Presenter is null until Awake runs, so the edit, refresh and visual-update methods
        /// cannot be used before then.
        /// </summary>
        public LacsTimelinePresenter Presenter { get; private set; }

        public IStudioScene ActiveScene { get; private set; }
        public string ClipName { get; private set; }
        public UIClipMotion ActiveMotion { get; private set; }
        public EventList<UILayer> Layers { get; private set; } = new EventList<UILayer>();
        public TimeRangeLong PlayRange { get; private set; }
        public List<UIClipMotion> Motions { get; private set; } = new List<UIClipMotion>();
        public bool IsBlend { get; private set; }
        public TimeLong CurrentTime { get; private set; }
        public LocomotionFilterArgs LocomotionState { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            Presenter = new LacsTimelinePresenter(this);
        }

        /// <summary>
        /// A missing key returns a new empty list that is not stored, so adding to it changes
        /// nothing.
        /// </summary>
        public List<BoolCurveSegment> GetSegments(UILayer layer, Foot foot) =>
            _segments.TryGetValue((layer, foot), out var segments) ? segments : new List<BoolCurveSegment>();

        /// <summary>The user adds a foot-lock segment on a layer's foot track at <paramref name="time"/>.</summary>
        public void AddFootLockSegment(UILayer layer, Foot foot, TimeLong time)
        {
            Presenter.RequestAddSegment(new LayerSegmentAddRequestEventArgs { Layer = layer, Foot = foot, RequestedTime = time });
        }

        public void EditFootLockSegment(UILayer layer, SegmentEditRequestEventArgs edit)
        {
            var request = new LayerSegmentEditRequestEventArgs(layer, edit);
            // Any EditAction other than Remove is sent as a move.
            if (edit.EditAction == EditAction.Remove)
            {
                Presenter.RequestSegmentRemove(request);
            }
            else
            {
                Presenter.RequestSegmentMove(request);
            }
        }

        public void UpdateActiveScene(IStudioScene scene, IStudioMixPanelTrackingManager mixPanelTrackingManager)
        {
            ActiveScene = scene;
            RaiseOnValueChanged();
        }

        public void UpdateTime(TimeLong time)
        {
            CurrentTime = time;
            RaiseOnValueChanged();
        }

        public void UpdateVisuals()
        {
            // The presenter recalculates layer ranges first, so the bound controls read the new
            // ones.
            Presenter.CalculateUpdatedLayerRanges();
            RaiseOnValueChanged();
        }

        public void RaiseUIUpdate()
        {
            RaiseOnValueChanged();
        }

        public void RefreshLocomotionData()
        {
            // One request is sent per layer currently in Layers; with no layers, nothing is
            // requested.
            foreach (var layer in Layers)
            {
                Presenter.UpdateLocomotionSegmentsRequest(new UpdateLocomotionSegmentsEventArgs { Layer = layer });
            }
        }

        public void UpdateLocomotionState(LocomotionFilterArgs args)
        {
            LocomotionState = args;
            RaiseOnValueChanged();
        }

        public void ClearFootGizmos()
        {
            // The serialized reference may be unassigned, and then there are no foot gizmos to
            // clear.
            if (footGizmosDrawerController != null)
            {
                footGizmosDrawerController.ClearGizmos();
            }
        }

        public void ClearLayers()
        {
            // A new list replaces the old one instead of clearing it, because Layers may be the
            // very list a caller passed to SetData.
            Layers = new EventList<UILayer>();
            _segments.Clear();
            RaiseOnValueChanged();
        }

        public void SetData(string clipName, UIClipMotion activeMotion, EventList<UILayer> layers, TimeRangeLong playRange, List<UIClipMotion> motions, bool isBlend)
        {
            ClipName = clipName;
            ActiveMotion = activeMotion;
            Layers = layers;
            PlayRange = playRange;
            Motions = motions;
            IsBlend = isBlend;
            // Each layer that has a gizmo drawer is registered by its guid. Without a controller,
            // nothing is registered.
            foreach (var layer in layers)
            {
                var drawer = Presenter.GetLocomotionGizmoDrawer(layer);
                if (drawer != null && footGizmosDrawerController != null)
                {
                    footGizmosDrawerController.AddGizmoDrawerForLayer(layer.guid, drawer);
                }
            }
            // This runs after Layers is assigned, because it requests segments for the layers it
            // finds there.
            RefreshLocomotionData();
            RaiseOnValueChanged();
        }

        public void UpdateLocomotionSegments(UILayer layer, LocomotionSegmentsUpdatedEventArgs args)
        {
            // Replaces any earlier list for this layer and foot.
            _segments[(layer, args.Foot)] = args.Segments;
            RaiseOnValueChanged();
        }
    }
}
