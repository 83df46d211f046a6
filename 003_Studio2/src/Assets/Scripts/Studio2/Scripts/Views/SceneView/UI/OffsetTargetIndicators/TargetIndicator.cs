/*
 * Keeps a screen-space marker on an entity's centre of mass. When that point leaves the 3D
 * viewport, the marker is pinned to the viewport's inset border and an arrow is turned toward the
 * target. InitialiseTargetIndicator must run first: it stores the camera, the canvas and the
 * viewport rect, and it caches the viewport's screen bounds. UpdateTargetIndicator then tests each
 * projected point against those cached bounds. UpdateViewportValues rebuilds the bounds when the
 * viewport is resized or the user scale changes, and both visibility flags raise the base class's
 * value-changed notification so bound UI can react.
 */
using System.Collections;
using Assets.Studio2.Scripts.Managers;
using Entities;
using Entities.Abstractions.Helper;
using Entities.Components;
using Serilog;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Utilities;
using UnityEngine;
using UnityEngine.UI;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.OffsetTargetIndicators
{
    public class TargetIndicator : SerializedPropertyBase
    {
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private Image offScreenTargetIndicator;

        /// <summary>
        /// World-space centre of mass, re-read from the NewtonComponent on every
        /// UpdateTargetIndicator call when that component is present.
        /// </summary>
        private Vector3 _target;

        private Camera mainCamera;
        private RectTransform viewArea3DContainer;
        private RectTransform mainCanvasRect;

        /// <summary>
        /// Inset, in canvas units, between the viewport edge and where a clamped indicator sits; it
        /// is multiplied by the canvas scale together with the half-width and half-height.
        /// </summary>
        private float outOfSightOffset;

        /// <summary>
        /// Screen-space bounds of the 3D viewport, rebuilt by UpdateViewportValues from its centre,
        /// size and canvas scale.
        /// </summary>
        private float right3DWindowBorder;
        private float top3DWindowBorder;
        private float left3DWindowBorder;
        private float bottom3DWindowBorder;

        private NewtonComponent newtonComponent;
        private ActorProfileComponent actorProfileComponent;

        /// <summary>
        /// Viewport centre in screen space and its size in canvas units;
        /// OutOfRangeindicatorPosition and GetIndicatorRotation measure offsets from this centre.
        /// </summary>
        private Vector3 viewArea3dPosition;
        private float viewArea3dWidth;
        private float viewArea3dHeight;
        private float mainCanvasScale;

        public bool IsTargetIndicatorVisible { get; private set; }
        public bool IsOffScreenTargetIndicatorVisible { get; private set; }

        private ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            _logger = Logger.GetLogger<TargetIndicator>().WithUnityContext(this);

            //Register Event
            StudioUIManager.onResizing3dViewport += StudioUIManager_onResizingAnyUiPanel;
            // These are static events, so OnDestroy must remove the same handlers or a destroyed
            // indicator would keep receiving calls.
            StudioUIManager.onSaveActorProfile += StudioUIManager_onSaveActorProfile;
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.userScale.onValueChanged += UserScale_onValueChanged;
        }

        private void OnDestroy()
        {
            StudioUIManager.onResizing3dViewport -= StudioUIManager_onResizingAnyUiPanel;
            StudioUIManager.onSaveActorProfile -= StudioUIManager_onSaveActorProfile;
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.userScale.onValueChanged -= UserScale_onValueChanged;
        }

        private void StudioUIManager_onResizingAnyUiPanel(object sender, bool isCollapsed)
        {
            // Hidden indicators skip the refresh, so their cached bounds keep their old values
            // until a later refresh.
            if (!IsTargetIndicatorVisible) return;
            
            if (isCollapsed)
            {
                // After a collapse, the new rect is read one frame later once layout has applied
                // it; an expansion reads the rect at once.
                StartCoroutine(UpdateViewportValuesCoroutine());
            }
            else
            {
                UpdateViewportValues();
            }
        }

        private void UserScale_onValueChanged(object sender, float e)
        {
            if (!IsTargetIndicatorVisible) return;
            // A user-scale change is always deferred by one frame, the same way a collapse is.
            StartCoroutine(UpdateViewportValuesCoroutine());
        }

        private void StudioUIManager_onSaveActorProfile(object sender, System.EventArgs e)
        {
            // Any saved actor profile triggers this handler, and the colour is re-read from this
            // indicator's own profile.
            if(actorProfileComponent != null)
            {
                offScreenTargetIndicator.color = actorProfileComponent.color.ConvertToUnity();
            }
        }

        public void InitialiseTargetIndicator(Entity entity, Camera mainCamera, RectTransform mainCanvasRect, 
            RectTransform RectToCalculate, float oosOffset)
        {
            actorProfileComponent = entity.root.GetComponent<ActorProfileComponent>();
            newtonComponent = entity.root.GetComponent<NewtonComponent>();
            // Without a NewtonComponent the method returns before storing the camera or viewport,
            // so UpdateTargetIndicator has no camera to project with.
            if (newtonComponent == null)
            {
                _logger.Error("NewtonComponent is null - cannot initialize target indicator");
                return;
            }
            _target = newtonComponent.GetCenterOfMass().ConvertToUnity();

            offScreenTargetIndicator.color = actorProfileComponent.color.ConvertToUnity();

            this.mainCamera = mainCamera;
            this.mainCanvasRect = mainCanvasRect;
            viewArea3DContainer = RectToCalculate;
            outOfSightOffset = oosOffset;
            
            // The bounds must be cached here because UpdateTargetIndicator compares against them
            // but never computes them itself.
            UpdateViewportValues();
        }

        public void UpdateVisibility(bool visibility)
        {
            // This only records the flag and notifies listeners; the cached viewport bounds are
            // not refreshed here.
            IsTargetIndicatorVisible = visibility;
            RaiseOnValueChanged();
        }

        public void UpdateTargetIndicator()
        {
            if (newtonComponent != null)
            {
                _target = newtonComponent.GetCenterOfMass().ConvertToUnity();
            }
            
            // Calculate screen position of target indicator
            Vector3 targetIndicatorScreenPosition = mainCamera.WorldToScreenPoint(_target);

            // A negative z from WorldToScreenPoint means the point is behind the camera, so only a
            // non-negative z can count as in view.
            bool isTargetInFrontAndInView = targetIndicatorScreenPosition.z >= 0f 
                                            && targetIndicatorScreenPosition.x <= right3DWindowBorder 
                                            && targetIndicatorScreenPosition.y <= top3DWindowBorder
                                            && targetIndicatorScreenPosition.x >= left3DWindowBorder
                                            && targetIndicatorScreenPosition.y >= bottom3DWindowBorder;
                
            // The target is inside the 3d viewport in front of the camera
            if (isTargetInFrontAndInView)
            {
                // z holds the depth from the camera; zeroing it keeps the marker on the canvas
                // plane when it is assigned as the position.
                targetIndicatorScreenPosition.z = 0f;
                UpdateIndicatorGameObject(false, targetIndicatorScreenPosition);
            }
            // The target is outside the 3d viewport in the front
            else if (targetIndicatorScreenPosition.z >= 0f)
            {
                UpdateIndicatorGameObject(true, targetIndicatorScreenPosition);
            }
            //the target is outside the 3d viewport and behind camera
            else
            {
                // Points behind the camera project mirrored, so they are reflected through the
                // viewport centre. For example, centre (960, 540) and projection (1200, 300) give
                // (720, 780), which turns the arrow toward the side the target is really on.
                targetIndicatorScreenPosition = 2f * viewArea3dPosition - targetIndicatorScreenPosition;
                UpdateIndicatorGameObject(true, targetIndicatorScreenPosition);
            }
        }

        private Vector3 OutOfRangeindicatorPosition(Vector3 indicatorPosition)
        {
            indicatorPosition.z = 0f;

            //relative to the 3d view position
            var relativePosition = viewArea3dPosition;
            indicatorPosition -= relativePosition;

            //check in which axis the indicator is going to go high than the border
            var xIndex = (viewArea3dWidth / 2 - outOfSightOffset) / Mathf.Abs(indicatorPosition.x);
            var yIndex = (viewArea3dHeight / 2 - outOfSightOffset) / Mathf.Abs(indicatorPosition.y);

            //arrow offset will change depending in which border it is shown
            if (xIndex < yIndex)
            {
                //check if it is left or rigth border
                var angle = Vector3.SignedAngle(Vector3.right, indicatorPosition, Vector3.forward);
                //this operation sets the indicator position to have it preserve the orientation and also to be in the border
                indicatorPosition.x = (Mathf.Sign(indicatorPosition.x)) * (viewArea3dWidth * 0.5f - outOfSightOffset) * mainCanvasScale;
                // The direction is kept by setting y = tan(angle) * x; in the example above the
                // angle is about 14.04 degrees, x becomes 380 and y becomes 0.25 * 380 = 95.
                indicatorPosition.y = Mathf.Tan((Mathf.PI / 180.0f) * angle) * indicatorPosition.x;
            }
            else
            {
                //check if it is top or bottom border
                var angle = Vector3.SignedAngle(Vector3.up, indicatorPosition, Vector3.forward);
                //this operation sets the indicator position to have it preserve the orientation and also to be in the border
                indicatorPosition.y = (Mathf.Sign(indicatorPosition.y)) * (viewArea3dHeight / 2 - outOfSightOffset) * mainCanvasScale;
                // This angle is measured from up and grows counterclockwise toward negative x,
                // which is why x = -tan(angle) * y carries a minus sign.
                indicatorPosition.x = -Mathf.Tan((Mathf.PI / 180.0f) * angle) * indicatorPosition.y;
            }

            // Converts the viewport-relative offset back into a screen position.
            indicatorPosition += relativePosition;
            return indicatorPosition;
        }

        private void UpdateIndicatorGameObject(bool isOutsideViewport, Vector3 indicatorPosition)
        {
            if (isOutsideViewport)
            {
                //target is outside the 3d viewport => move the indicator inside
                indicatorPosition = OutOfRangeindicatorPosition(indicatorPosition);
                UpdateOffscreenIndicatorVisibility(true);
                //rotate the arrow
                offScreenTargetIndicator.rectTransform.rotation = Quaternion.Euler(GetIndicatorRotation(indicatorPosition));
            }
            else
            {
                UpdateOffscreenIndicatorVisibility(false);
            }
            //update position
            rectTransform.position = indicatorPosition;
        }

        private Vector3 GetIndicatorRotation(Vector3 indicatorPosition)
        {
            var relativePosition = viewArea3dPosition;
            // Rotating about z by this angle turns the arrow's local up axis from the viewport
            // centre toward the clamped position, that is, outward in the target's direction.
            var angle = Vector3.SignedAngle(Vector3.up, indicatorPosition - relativePosition, Vector3.forward);
            return new Vector3(0, 0, angle);
        }
        
        private IEnumerator UpdateViewportValuesCoroutine()
        {
            yield return null; // Wait for transition
            UpdateViewportValues();
        }

        private void UpdateViewportValues()
        {
            // Returns when nothing has been initialised yet, for example when a resize event
            // arrives before InitialiseTargetIndicator.
            if (viewArea3DContainer == null)
            {
                return;
            }

            viewArea3dPosition = viewArea3DContainer.transform.position;
            viewArea3dWidth = viewArea3DContainer.rect.width;
            viewArea3dHeight = viewArea3DContainer.rect.height;
            mainCanvasScale = mainCanvasRect.localScale.x;

            // Rect sizes are in canvas units, so they are multiplied by the canvas x scale to get
            // pixels; width 800 with scale 1.5 and centre x 960 gives a right border of 960 + 400
            // * 1.5 = 1560.
            right3DWindowBorder = viewArea3dPosition.x + (viewArea3dWidth / 2) * mainCanvasScale;
            top3DWindowBorder = viewArea3dPosition.y + (viewArea3dHeight / 2) * mainCanvasScale;
            left3DWindowBorder = viewArea3dPosition.x - (viewArea3dWidth / 2) * mainCanvasScale;
            bottom3DWindowBorder = viewArea3dPosition.y - (viewArea3dHeight / 2) * mainCanvasScale;
        }

        private void UpdateOffscreenIndicatorVisibility(bool visibility)
        {
            IsOffScreenTargetIndicatorVisible = visibility;
            RaiseOnValueChanged();
        }
    }
}
