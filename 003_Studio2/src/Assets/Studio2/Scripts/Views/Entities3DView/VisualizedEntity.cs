using System.Collections.Generic;
using Entities;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Events;
using Entities.Extensions;
using Entities.Components.LiveInput;
using Entities.Helper.Enums;
using Entities.Persistence;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.Entities3DView
{
    /// <summary>
    /// The 3D view's object for one root entity of the scene: what is shown of it and how.
    /// </summary>
    public class VisualizedEntity : MonoBehaviour
    {
        public Entity Entity { get; private set; }
        public bool IsSelected { get; private set; }
        public bool IsOutlined { get; private set; }
        public bool IsHiddenByMode { get; private set; }
        public bool IsConnected { get; private set; }
        public bool ShowsBoundingBox { get; private set; }
        /// <summary>The colour the entity is drawn in, when one was set (an actor's profile colour).</summary>
        public Color? Color { get; private set; }
        public List<SmartglovesComponent> AffectedSmartgloves { get; } = new List<SmartglovesComponent>();

        private World _world;
        private int _positionChangeId;
        private int _coilCaptureSpaceChangeId, _coilVisibilityChangeId;

        /// <summary>Takes the entity's name and position, and follows its position (and a Coil Pro's capture space and visibility).</summary>
        public void Initialize(Entity entity)
        {
            Entity = entity;
            gameObject.name = entity.name;
            transform.position = entity.transform.position.ConvertToUnity();
            _world = entity.world;
            if (_world == null)   // an actor being made in the profile panel, not yet in the scene
                return;
            _positionChangeId = _world.RegisterComponentPropertyValueChange(entity.transform, nameof(TransformComponent.localPosition));
            if (entity.TryGetComponent(out CoilProComponent coilPro))
            {
                _coilCaptureSpaceChangeId = _world.RegisterComponentPropertyValueChange(coilPro, nameof(CoilProComponent.IsCaptureSpaceVisible));
                if (entity.TryGetComponent(out AnimatableComponent animatable))
                    _coilVisibilityChangeId = _world.RegisterComponentPropertyValueChange(animatable, nameof(AnimatableComponent.entityVisibilityState));
            }
            _world.OnComponentPropertyValueChanged += World_OnComponentPropertyValueChanged;
        }

        private void OnDestroy()
        {
            if (_world == null)
                return;
            _world.OnComponentPropertyValueChanged -= World_OnComponentPropertyValueChanged;
            _world.UnRegisterComponentPropertyValueChange(_positionChangeId);
            _world.UnRegisterComponentPropertyValueChange(_coilCaptureSpaceChangeId);
            _world.UnRegisterComponentPropertyValueChange(_coilVisibilityChangeId);
        }

        private void World_OnComponentPropertyValueChanged(object sender, ComponentPropertyChangedEvent e)
        {
            if (e.Key == _positionChangeId)
                transform.position = Entity.transform.position.ConvertToUnity();
            else if (e.Key == _coilCaptureSpaceChangeId || e.Key == _coilVisibilityChangeId)
                ApplyCoilVisibility();
        }

        /// <summary>A Coil Pro's visualization shows its capture space as the coil sets it, and hides with the coil.</summary>
        public void ApplyCoilVisibility()
        {
            var coilVisualization = GetComponent<CoilProVisualization>();
            if (GetVisibilityState().IsHidden())
                coilVisualization.SetCoilCaptureSpaceVisibilityOverride(false);
            else
                coilVisualization.ClearCoilCaptureSpaceVisibilityOverride();
            coilVisualization.ApplyCoilVisualizationVisibility();
            coilVisualization.ApplyCoilGradiantRangeVisibilityState();
        }

        /// <summary>Hidden while a mode hides it, else the visibility the user set on it.</summary>
        public EntityVisibilityState GetVisibilityState()
        {
            if (IsHiddenByMode)
                return EntityVisibilityState.Hidden;
            return Entity.TryGetComponent(out AnimatableComponent animatable) ? animatable.entityVisibilityState : EntityVisibilityState.Visible;
        }

        public void SetSelected(bool isSelected) => IsSelected = isSelected;

        public void SetOutlined(bool isOutlined) => IsOutlined = isOutlined;

        /// <summary>Hidden while a mode (recording, clip isolation) shows other entities only.</summary>
        public void SetHiddenByMode(bool isHidden)
        {
            IsHiddenByMode = isHidden;
            gameObject.SetActive(!isHidden);
        }

        public void SetConnected(bool isConnected)
        {
            IsConnected = isConnected;
            GetComponent<CoilProVisualization>()?.SetCoilConnectionStatus(isConnected);
        }

        public void SetShowsBoundingBox(bool showsBoundingBox) => ShowsBoundingBox = showsBoundingBox;

        public void SetColor(Color color) => Color = color;
    }
}
