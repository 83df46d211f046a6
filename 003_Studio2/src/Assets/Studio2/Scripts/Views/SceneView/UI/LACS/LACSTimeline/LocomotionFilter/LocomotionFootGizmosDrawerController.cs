/*
 * Draws left and right foot-lock gizmos each frame for every registered layer drawer, but only
 * while locomotion is active and the foot-lock gizmo preference is on. The locomotion flag is one
 * shared bool that the last event to fire overwrites. A filter toggle sets it directly, while an
 * active clip or motion change recomputes it from the clip. Drawers are added and removed by layer
 * Guid through the public methods. Awake subscribes the three handlers and OnDestroy unsubscribes
 * them.
 */
using System;
using System.Collections.Generic;
using Studio2.Scripts.UI.ColorManagement;
using Entities.Animation;
using Entities.Animation.Layers;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LocomotionFilter
{
    public class LocomotionFootGizmosDrawerController : MonoBehaviour
    {
        private bool _isLocomotionActive;

        /// <summary>
        /// Keyed by layer Guid. The first drawer registered for a Guid stays, and later adds for
        /// that Guid are ignored.
        /// </summary>
        private readonly Dictionary<Guid, LayerLocomotionFootGizmosDrawer> _gizmosEnabledDictionary = new Dictionary<Guid, LayerLocomotionFootGizmosDrawer>();

        /// <summary>
        /// Read once in Awake, so colour changes made afterwards are not picked up.
        /// </summary>
        private Color _defaultColorLeftFoot;
        private Color _defaultColorRightFoot;
        private void Awake()
        {
            StudioUIManager.config.ClipLocomotionFilter.onValueChanged += IsLocomotionFilterEnabled_onValueChanged;
            ScenePresenter.instance.onActiveClipChanged += ScenePresenter_onActiveClipChanged;
            ScenePresenter.instance.onActiveMotionChanged += ScenePresenter_onActiveMotionChanged;
            _defaultColorLeftFoot = StudioColorManager.GetColor(StudioColorTags.FootLockL);
            _defaultColorRightFoot = StudioColorManager.GetColor(StudioColorTags.FootLockR);
        }

        private void OnDestroy()
        {
            StudioUIManager.config.ClipLocomotionFilter.onValueChanged -= IsLocomotionFilterEnabled_onValueChanged;
            ScenePresenter.instance.onActiveClipChanged -= ScenePresenter_onActiveClipChanged;
            ScenePresenter.instance.onActiveMotionChanged -= ScenePresenter_onActiveMotionChanged;
        }

        private void Update()
        {
            if (_isLocomotionActive && StudioRuntimeUnity.playerPrefs.isFootLockGizmosShown)
            {
                foreach (var layerDrawer in _gizmosEnabledDictionary.Values)
                {
                    // Each drawer is called twice per frame: true with the left-foot colour, false
                    // with the right.
                    layerDrawer.DrawLocomotionFootGizmo(true, _defaultColorLeftFoot);
                    layerDrawer.DrawLocomotionFootGizmo(false, _defaultColorRightFoot);
                }
            }
        }

        private void ScenePresenter_onActiveClipChanged(object sender, ActiveClipChangedEventArgs args)
        {
            // Clip changes read ActiveMotion from their args and go through the same clip-based
            // check as motion changes.
            SetLocomotionActiveState(args.ActiveMotion);
        }

        private void ScenePresenter_onActiveMotionChanged(object sender, ActiveMotionChangedEventArgs args)
        {
            var activeMotion = args.ActiveMotion;
            SetLocomotionActiveState(activeMotion);
        }

        private void IsLocomotionFilterEnabled_onValueChanged(object sender, LocomotionFilterArgs e)
        {
            SetLocomotionActiveState(e);
        }

        private void SetLocomotionActiveState(LocomotionFilterArgs filterArgs)
        {
            _isLocomotionActive = filterArgs.State;
        }

        private void SetLocomotionActiveState(Entities.Animation.AnimationClip animationClip)
        {
            // Yields false for a null clip or any clip that is not an ActorClip.
            _isLocomotionActive = animationClip is ActorClip actorClip && actorClip.IsLocomotionActive();
        }

        public void AddGizmoDrawerForLayer(Guid layerGuid, LayerLocomotionFootGizmosDrawer layerDrawer)
        {
            if (!_gizmosEnabledDictionary.ContainsKey(layerGuid))
            {
                _gizmosEnabledDictionary.Add(layerGuid, layerDrawer);
            }
        }

        public void RemoveGizmoDrawerForLayer(BaseLayer layer)
        {
            // Removing a Guid that was never added is a no-op.
            if (_gizmosEnabledDictionary.ContainsKey(layer.guid))
            {
                _gizmosEnabledDictionary.Remove(layer.guid);
            }
        }

        /// <summary>
        /// Leaves the locomotion flag as it is, so drawing resumes once drawers are added again.
        /// </summary>
        public void ClearGizmos()
        {
            _gizmosEnabledDictionary.Clear();
        }
    }
}
