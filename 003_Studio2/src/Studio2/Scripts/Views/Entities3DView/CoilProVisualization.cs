/*
 * Drives the visuals around a coil entity: a floor disc sized to its maximum range whose ring
 * radii and tint follow the coil's height and connection state, a line from the coil down to the
 * floor, and an inner-radius object whose shader fade, enabled and saturated values are written
 * through callbacks handed to an InnerCoilSphereLogic. Initialize must run before anything else,
 * because it reads the ranges from the entity's CoilProComponent, subscribes to changes of the
 * coil transform's local position and instantiates both prefabs. Each local-position change
 * re-projects the disc onto the floor. Each frame, while the coil is visible and connected, the
 * smallest too-close glove distance goes to the sphere logic.
 */
using System;
using System.Collections.Generic;
using Entities.Components.LiveInput;
using Entities.Events;
using Entities.Extensions;
using Entities.Helper.Enums;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.Entities3DView;
using StudioCore;
using Unity.Mathematics;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.Entities3DView
{
    /// <summary>
    /// Controls all visual aspects of the Coil Pro object
    /// </summary>
    public class CoilProVisualization : MonoBehaviour
    {
        /// <summary>
        /// Added to the minimum range to form the show limit passed to InnerCoilSphereLogic; with a
        /// minimum range of 0.5 the limit becomes 0.6.
        /// </summary>
        private const float INNER_RANGE_EXTENDED_RADIUS = .1f;
        private const float FADE_OFFSET = .05f;
        private const float CAPTURE_SPACE_ALPHA_VISIBLE = 0.3f;
        private const float CAPTURE_SPACE_ALPHA_HIDDEN = 0f;
        /// <summary>
        /// Subtracted from the safe-to-maximum range ratio before clamping to 0..1; safe range 3
        /// and maximum 4 give 0.75 - 0.1 = 0.65.
        /// </summary>
        private const float CAPTURE_EFFECTIVE_SPACE_RATIO_OFFSET = -0.1f;

        #region Serialized Fields
        
        /// <summary>
        /// Overwritten in SetupEntityReference with minimum range plus INNER_RANGE_EXTENDED_RADIUS,
        /// so the inspector value never reaches InnerCoilSphereLogic.
        /// </summary>
        [SerializeField, Range(0, 2)] private float innerRadiusShowLimit = 1.5f;
        
        #endregion

        #region Fields

        /// <summary>
        /// Starts at -1, so the first UpdateFloorGradient call sees a different height for any
        /// non-negative coil height and computes the rings.
        /// </summary>
        private float _cachedOffsetHeight = -1f;
        private float _innerRadius;
        private float _outerRadius;
        private float _effectiveRadiusRatio;
        private VisualizedEntity _visualizedEntity;
        private Entities.Helper.Enums.EntityVisibilityState _coilProVisibilityState => _visualizedEntity.GetVisibilityState();
        private readonly List<SmartglovesComponent> _smartglovesToEvaluate = new();

        private int _transformChangeId;
        private Entities.Components.TransformComponent _coilTransformComponent;
        private CoilProComponent _coilComponent;
        /// <summary>
        /// When set, takes precedence over the component's IsCaptureSpaceVisible; null means the
        /// component decides.
        /// </summary>
        private bool? _isCaptureSpaceVisibleOverride;

        private readonly GameObject _lineRendererInnerHolder;
        private readonly GameObject _lineRendererOuterHolder;
        private Material _captureSpaceMaterial;
        private Material _innerRadiusMaterial;

        private Vector3 _positionOnFloor;
        private GameObject _captureSpaceGameobject;

        private InnerCoilSphereLogic _innerCoilSphereLogic = null;
        private bool _isCoilConnected;
        private Color _heightIndicatorColor;
        #endregion

        /// <summary>
        /// SetupEntityReference runs first because the disc scale needs _outerRadius, and
        /// ApplyCoilConnectedState runs last because it needs both materials and the sphere logic.
        /// </summary>
        public void Initialize(VisualizedEntity visualizedEntity, GameObject coilFloorGradientPrefab, GameObject coilInnerRadiusPrefab)
        {
            _visualizedEntity = visualizedEntity;

            SetupEntityReference();
            
            _captureSpaceGameobject = Instantiate(coilFloorGradientPrefab, this.transform.parent);
            // Scaled to twice the maximum range, so the disc's diameter spans the full range in
            // every axis.
            _captureSpaceGameobject.transform.localScale = new Vector3(2 * _outerRadius, 2 * _outerRadius, 2 * _outerRadius);
            _captureSpaceMaterial = _captureSpaceGameobject.GetComponent<Renderer>().material;

            // Renderer.material returns a per-renderer instance, so the shader values set here and
            // in the callbacks affect only this coil's object.
            _innerRadiusMaterial = Instantiate(coilInnerRadiusPrefab, transform).GetComponent<Renderer>().material;
            
            _innerRadiusMaterial.SetColor("_Color", StudioColorManager.GetColor(UIColorTags.SignalInfoPrimary));
            _innerRadiusMaterial.SetColor("_ErrorColor", StudioColorManager.GetColor(UIColorTags.SignalErrorPrimary));
            _innerRadiusMaterial.SetFloat("_IsSaturated", 0);
            _innerRadiusMaterial.SetFloat("_IsEnabled", 0);

            _heightIndicatorColor = StudioColorManager.GetColor(UIColorTags.SignalWarningPrimary);
            
            UpdatePositionOnFloor();
            ClearCoilCaptureSpaceVisibilityOverride();
            ApplyCoilConnectedState();
        }

        private void Update() 
        {
            // A hidden coil skips both the height line and the proximity update.
            if (_coilProVisibilityState.IsHidden())
                return;
            
            GizmoDrawer.DrawLine("coil_height_indicator_line", gameObject.transform.position, _positionOnFloor, 1f, _heightIndicatorColor);

            if (_isCoilConnected && _smartglovesToEvaluate.Count > 0)
            {
                // Stays at float.MaxValue when no glove is both coil-available and too close, and
                // that value is still passed to the shader logic.
                float newSmallestDistance = float.MaxValue;
                foreach (SmartglovesComponent smartglovesComponent in _smartglovesToEvaluate)
                {
                    if (smartglovesComponent.IsCoilProAvailable() && smartglovesComponent.IsCoilProTooClose(out float distance)) 
                        newSmallestDistance = Math.Min(newSmallestDistance, distance);
                }

                _innerCoilSphereLogic.ApplyMinimumDistanceToShader(newSmallestDistance);
            }
            
        }

        private void OnDestroy()
        {
            // Unsubscribes the handler added in SetupEntityReference so the world no longer calls
            // into a destroyed component.
            _visualizedEntity.Entity.world.OnComponentPropertyValueChanged -= World_OnComponentPropertyValueChanged;
            
            Destroy(_lineRendererInnerHolder);
            Destroy(_lineRendererOuterHolder);
            Destroy(_captureSpaceGameobject);
        }

        private void SetInnerSphereFadeCallback(float fade)
        {
            _innerRadiusMaterial.SetFloat("_distance", fade);
        }

        private void SetInnerSphereEnabledCallback(bool isEnabled)
        {
            _innerRadiusMaterial.SetFloat("_IsEnabled", isEnabled ? 1 : 0);            
        }

        private void SetInnerSphereSaturatedCallback(bool isSaturated)
        {
            _innerRadiusMaterial.SetFloat("_IsSaturated", isSaturated ? 1 : 0);
        }

        #region Public Methods

        public void SetAffectedTransformComponents(List<SmartglovesComponent> smartglovesComponents)
        {
            _smartglovesToEvaluate.Clear();
            _smartglovesToEvaluate.AddRange(smartglovesComponents);
        }

        public void ApplyCoilGradiantRangeVisibilityState()
        {
            // Alpha is 0.3 when visible and 0 when hidden; the decision comes from
            // GetCoilCaptureSpaceVisibilityState, so an active override wins.
            _captureSpaceMaterial.SetFloat("_GradientAlpha", GetCoilCaptureSpaceVisibilityState() ? CAPTURE_SPACE_ALPHA_VISIBLE : CAPTURE_SPACE_ALPHA_HIDDEN);
        }

        public bool GetCoilCaptureSpaceVisibilityState()
        {
            return _isCaptureSpaceVisibleOverride ?? _coilComponent.IsCaptureSpaceVisible;
        }
        
        public void SetCoilCaptureSpaceVisibilityOverride(bool isVisible)
        {
            _isCaptureSpaceVisibleOverride = isVisible;
        }

        public void ClearCoilCaptureSpaceVisibilityOverride()
        {
            _isCaptureSpaceVisibleOverride = null;
        }

        public void ApplyCoilVisualizationVisibility()
        {
            if (_coilProVisibilityState.IsHidden()) 
                _innerCoilSphereLogic.ForceHideInnerSphere();
        }

        public void SetCoilConnectionStatus(bool isConnected)
        {
            // Skipping unchanged states avoids queuing redundant main-thread work.
            if(_isCoilConnected == isConnected)
                return;

            _isCoilConnected = isConnected;
            ApplyCoilConnectedState();
        }
        #endregion
        
        private void ApplyCoilConnectedState()
        {
            // Material changes are posted to Unity's main thread; the closure reads
            // _isCoilConnected when it runs, so two quick toggles both apply the latest value.
            AsyncThread.RunOnMainThread(
                () =>
                {
                    UIColorTags tag = _isCoilConnected ? UIColorTags.SignalSuccessPrimary : UIColorTags.SignalNeutralPrimary;
                    _captureSpaceMaterial.SetColor("_Color", StudioColorManager.GetColor(tag));

                    if (!_isCoilConnected)
                        _innerCoilSphereLogic.ForceHideInnerSphere();
                });
        }
        
        private void SetupEntityReference()
        {
            // Throws when the entity has no CoilProComponent, which stops Initialize before any
            // prefab is instantiated.
            if (!_visualizedEntity.Entity.TryGetComponent(out _coilComponent)) 
                throw new MissingReferenceException("Provided Coil Pro entity does not have a CoilProComponent");

            _coilTransformComponent = _visualizedEntity.Entity.transform;
            var world = _visualizedEntity.Entity.world;
            // The returned key identifies localPosition changes of this transform;
            // World_OnComponentPropertyValueChanged compares incoming event keys against it.
            _transformChangeId = world.RegisterComponentPropertyValueChange(_coilTransformComponent, nameof(Entities.Components.TransformComponent.localPosition));

            world.OnComponentPropertyValueChanged += World_OnComponentPropertyValueChanged;

            _effectiveRadiusRatio = Mathf.Clamp01(_coilComponent.SafeRange / _coilComponent.MaximumRange + CAPTURE_EFFECTIVE_SPACE_RATIO_OFFSET);
            _outerRadius = _coilComponent.MaximumRange;
            _innerRadius = _coilComponent.MinimumRange;
            
            innerRadiusShowLimit = _innerRadius + INNER_RANGE_EXTENDED_RADIUS;
            
            _innerCoilSphereLogic = new InnerCoilSphereLogic(
                _innerRadius, 
                innerRadiusShowLimit, 
                FADE_OFFSET, 
                SetInnerSphereFadeCallback, 
                SetInnerSphereEnabledCallback, 
                SetInnerSphereSaturatedCallback);
        }

        private void UpdatePositionOnFloor()
        {
            _positionOnFloor = _coilTransformComponent.localPosition.ConvertToUnity();
            // Zeroing y projects the coil onto the floor plane; the same point is the lower end of
            // the height line drawn in Update.
            _positionOnFloor.y = 0;
            _captureSpaceGameobject.transform.position = _positionOnFloor;

            UpdateFloorGradient();
        }

        private void UpdateFloorGradient()
        {
            // Skips the work when the height has barely changed, since the rings depend only on
            // height.
            if (Math.Abs(_cachedOffsetHeight - transform.position.y) < 1.1920929e-07f)
                return;

            _cachedOffsetHeight = transform.position.y;
            // Treats the disc as a slice of a sphere of radius 4.8 at the coil's height: at height
            // 0 the radius is 4.8, and at 2.4 it is sqrt(23.04 - 5.76) ≈ 4.16.
            var screenRadius = (float)Math.Sqrt(Math.Pow(4.8f, 2) - Math.Pow(_cachedOffsetHeight, 2));
            //convert world ring radius to gradient ring radius
            var radiusInPercent = math.remap(0, 4.8f, 0f, .5f, screenRadius);
            _captureSpaceMaterial.SetFloat("_Outer_Ring_Radius", radiusInPercent);

            // The inner ring is the outer ring scaled by the effective ratio; an outer value of
            // 0.5 with a ratio of 0.65 gives 0.325.
            float captureSpacePercentage = radiusInPercent * _effectiveRadiusRatio;
            _captureSpaceMaterial.SetFloat("_Inner_Ring_Radius", captureSpacePercentage);
        }
        
        private void World_OnComponentPropertyValueChanged(object sender, ComponentPropertyChangedEvent e)
        {
            // The world raises this event for every registered property, so only the coil's
            // localPosition key triggers re-projection.
            if(e.Key == _transformChangeId)
                UpdatePositionOnFloor();
        }
    }
}
